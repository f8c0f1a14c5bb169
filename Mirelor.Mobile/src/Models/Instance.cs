/*
 * Instance is a SQLite row keyed on UID_Alert that links to its customer only through
 * UID_Customer, and the Customer object itself is not stored. InstanceDetails is an unmapped model
 * that ties a perspective filter to a customer and an instance, with the instance nested inside
 * it.
 */
using SQLite;
using System;

namespace Mirelor.Mobile.Models
{
    /// <summary>
    /// Instance Model
    /// </summary>
    public class Instance
    {
        [PrimaryKey]
        public string UID_Alert { get; set; }
        public string UID_Instance { get; set; }
        public string Name_Instance { get; set; }
        public string Description_Instance { get; set; }
        public string UID_Customer { get; set; }
        public bool isDeleted { get; set; }
        public DateTime Created_Date { get; set; }
        public DateTime Updated_Date { get; set; }
        /// <summary>
        /// Not a column, so it is null after a read.
        /// </summary>
        [Ignore]
        public Customer Customer { get; set; }
    }

    /// <summary>
    /// InstanceDetails
    /// </summary>
    public class InstanceDetails
    {
        public string UID_PerspectiveFilter { get; set; }
        public string UID_Perspective { get; set; }
        public string UID_Customer { get; set; }
        public string UID_Instance { get; set; }
        public bool isDeleted { get; set; }
        public Instance Instance { get; set; }
    }

}
