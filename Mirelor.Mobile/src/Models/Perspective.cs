/*
 * A saved perspective and its filters, stored in SQLite as separate tables linked by
 * UID_Perspective, plus a wrapper for the perspective list.
 */
using SQLite;
using System;
using System.Collections.Generic;

namespace Mirelor.Mobile.Models
{
    public class Perspective
    {
        [PrimaryKey]
        public String UID_Perspective { get; set; }

        public String UID_User { get; set; }

        public String Name_Perspective { get; set; }

        public String Type_Perspective { get; set; }

        public DateTime Created_Date { get; set; }

        public DateTime Updated_Date { get; set; }

        /// <summary>
        /// The filters are not columns of the perspective table, so they are loaded from the
        /// PerspectiveFilter table and attached by code.
        /// </summary>
        [Ignore]
        public List<PerspectiveFilter> PerspectiveFilters { get; set; }
    }

    /// <summary>
    /// Each filter row ties one perspective to one customer and one instance through their ids.
    /// </summary>
    public class PerspectiveFilter
    {
        [PrimaryKey]
        public String UID_PerspectiveFilter { get; set; }

        public String UID_Perspective { get; set; }

        public String UID_Customer { get; set; }

        public String UID_Instance { get; set; }
    }

    public class PerspectiveData
    {
        public List<Perspective> Perspective { get; set; }
    }
}
