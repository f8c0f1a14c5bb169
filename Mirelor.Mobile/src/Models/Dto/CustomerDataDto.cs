/*
 * Transfer shapes for customers, instances and perspectives as they are exchanged with the
 * service. They repeat the stored models' fields, but their nested lists are plain members with no
 * Ignore attribute and no constructor, so those lists stay null unless the payload fills them.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace Mirelor.Mobile.Models.Dto
{
    /// <summary>
    /// Wraps the customer list under the name Customers.
    /// </summary>
    public class CustomerDataDto
    {
        public List<CustomerDto> Customers { get; set; }
    }

    public class CustomerDto
    {      
        public String UID_Customer { get; set; }
      
        public String Name_Customer { get; set; }
       
        public String Email_Customer { get; set; }
      

        public DateTime Created_Date { get; set; }
      
        public DateTime Updated_Date { get; set; }

        /// <summary>
        /// Left null unless set.
        /// </summary>
        public List<InstanceDto> Instances { get; set; }
    }

    public class InstanceDto
    {    
        public String UID_Instance { get; set; }
        
        public String Name_Instance { get; set; }
       
        public String Description_Instance { get; set; }
       
        public String UID_Customer { get; set; }

        /// <summary>
        /// Points back to the owning customer, so a CustomerDto and its InstanceDto objects can
        /// reference each other.
        /// </summary>
        public CustomerDto Customer { get; set; }
    }

    /// <summary>
    /// Same fields as CustomerDataResponse, but the Instances list is not created for you, unlike
    /// the stored model.
    /// </summary>
    public class CustomerDataResponseDto
    {
        [PrimaryKey]
        public String UID_Customer { get; set; }

        public String Name_Customer { get; set; }

        public String Email_Customer { get; set; }

        public DateTime Created_Date { get; set; }

        public DateTime Updated_Date { get; set; }

        public List<InstanceDataResponseDto> Instances { get; set; }       
    }

    public class InstanceDataResponseDto
    {
        public String UID_Instance { get; set; }

        public String Name_Instance { get; set; }

        public String Description_Instance { get; set; }

        public String UID_Customer { get; set; }

        public bool IsSelected { get; set; }
    }

    /// <summary>
    /// Wraps the perspective list under the name Perspective.
    /// </summary>
    public class PerspectiveDataDto
    {
        public List<PerspectiveDto> Perspective { get; set; }
    }

    public class PerspectiveDto
    {
        public String UID_Perspective { get; set; }

        public String UID_User { get; set; }

        public String Name_Perspective { get; set; }

        public String Type_Perspective { get; set; }

        public DateTime Created_Date { get; set; }

        public DateTime Updated_Date { get; set; }

        /// <summary>
        /// Uses the stored PerspectiveFilter model directly for the filter entries.
        /// </summary>
        public List<PerspectiveFilter> PerspectiveFilters { get; set; }
    }
}
