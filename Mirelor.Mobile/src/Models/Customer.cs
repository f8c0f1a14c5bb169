/*
 * Customer row for the local SQLite cache, keyed on UID_Alert rather than UID_Customer; the
 * Instances list is not a column, so it is null on rows read back.
 */
using SQLite;
using System;
using System.Collections.Generic;

namespace Mirelor.Mobile.Models
{
    /// <summary>
    /// Customer Model
    /// </summary>
    public class Customer
    {
        [PrimaryKey]
        public string UID_Alert { get; set; }
        public string UID_Customer { get; set; }
        public string Name_Customer { get; set; }
        public string Email_Customer { get; set; }
        public DateTime Created_Date { get; set; }
        public DateTime Updated_Date { get; set; }
        [Ignore]
        public List<Instance> Instances { get; set; }
    }

}
