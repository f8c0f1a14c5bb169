/*
 * Models for customers and their instances as received from the service and stored in SQLite, plus
 * the grouped customer and perspective rows used by list views. A customer carries its instances
 * in an in-memory list that is never written to its own table.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Mirelor.Mobile.Models
{
    public class CustomerData
    {
        public List<Customer> Customers { get; set; }
    }

    public class CustomerWithInstancesDataResponse
    {
        public List<CustomerDataResponse> Customer { get; set; }
    }

    public class InstanceDataResponse
    {
        /// <summary>
        /// UID_Instance is the SQLite key for stored instance rows.
        /// </summary>
        [PrimaryKey]
        public String UID_Instance { get; set; }

        public String Name_Instance { get; set; }

        public String Description_Instance { get; set; }

        public String UID_Customer { get; set; }

        public bool IsSelected { get; set; }
    }

    public class CustomerDataResponse
    {
        [PrimaryKey]
        public String UID_Customer { get; set; }

        public String Name_Customer { get; set; }

        public String Email_Customer { get; set; }

        public DateTime Created_Date { get; set; }

        public DateTime Updated_Date { get; set; }

        /// <summary>
        /// Kept out of the customer table; the constructor sets an empty list, so code can add to
        /// it right after construction without a null check.
        /// </summary>
        [Ignore]
        public List<InstanceDataResponse> Instances { get; set; }

        public CustomerDataResponse()
        {
            Instances = new List<InstanceDataResponse>();
        }
    }

    /// <summary>
    /// A list-view group: the collection holds the group's rows, while Title and ShortName label
    /// the group and are set once by the constructor.
    /// </summary>
    public class CustomerPerspectiveGroup : System.Collections.ObjectModel.ObservableCollection<CustomerPerspective>, INotifyPropertyChanged
    {
        public string Title { get; set; }
        public string ShortName { get; set; }
        /// <summary>
        /// ItemCount is a plain property that is set separately; nothing here ties it to the number
        /// of rows in the collection.
        /// </summary>
        public int ItemCount { get; set; }

        public CustomerPerspectiveGroup(string title, string shortName)
        {
            Title = title;
            ShortName = shortName;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }

    /// <summary>
    /// One row in a group, and IsPerspective tells whether the row is a perspective or a customer.
    /// </summary>
    public class CustomerPerspective
    {
        public string Name { get; set; }
        public String UID_Customer { get; set; }
        public String UID_Perspective { get; set; }
        public String Icon { get; set; }
        public bool IsPerspective { get; set; }
    }
}
