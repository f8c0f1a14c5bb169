/*
 * Models for building and saving perspectives: selectable instance rows, customer groups that hold
 * those rows and can expand or collapse, an offline record that keeps a perspective as text, and
 * the request and response shapes for creating and deleting one. Selection and expansion raise
 * change notices so bound views update, and group constructors copy instance rows into fresh
 * Instances objects that belong to the new group.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Mirelor.Mobile.Models
{
    /// <summary>
    /// A selectable instance row, stored with UID_Instance as its SQLite key.
    /// </summary>
    public class Instances : INotifyPropertyChanged
    {
        private bool _isSelected;

        [PrimaryKey]
        public String UID_Instance { get; set; }

        public String Name_Instance { get; set; }

        public String Description_Instance { get; set; }

        public String UID_Customer { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            // Raises the change notice only when the value really changes, so setting the same
            // value twice gives one notice.
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A perspective kept locally, with an auto-numbered key; its content is held as a single
    /// string in PerspectiveData.
    /// </summary>
    public class PerspectiveOffline
    {
        [PrimaryKey,AutoIncrement]
        public int P_Id { get; set; }
        public string PerspectiveName { get; set; }

        public string PerspectiveData { get; set; }
        
        public bool IsOffline { get; set; }
    }

    /// <summary>
    /// A customer group whose items are its instance rows. The header fields and the expansion
    /// state sit on the collection itself.
    /// </summary>
    public class CustomersList : System.Collections.ObjectModel.ObservableCollection<Instances>, INotifyPropertyChanged
    {
        [PrimaryKey]
        public String UID_Customer { get; set; }

        public String Name_Customer { get; set; }
        public String Email_Customer { get; set; }
        [Ignore]
        public String ShortName { get; set; }

        [Ignore]
        public bool Expanded
        {
            get { return _expanded; }
            // Raises notices for both Expanded and StateIcon, because StateIcon is computed from
            // Expanded and a bound arrow would not refresh otherwise.
            set
            {
                if (_expanded != value)
                {
                    _expanded = value;
                    OnPropertyChanged("Expanded");
                    OnPropertyChanged("StateIcon");
                }
            }
        }
        [Ignore]
        public String StateIcon
        {
            // Expanded shows "downArrow.png" and collapsed shows "UpArrow.png".
            get { return this.Expanded ? "downArrow.png" : "UpArrow.png"; }
        }
        public int InstancesCount { get; set; }

        /// <summary>
        /// Groups start expanded unless a constructor sets otherwise.
        /// </summary>
        private bool _expanded = true;

        /// <summary>
        /// Copies a group's header and expansion state. Instance rows are copied only when the
        /// source is expanded and isUpdateList is true, so a collapsed source gives an empty group.
        /// For example, a source with 3 rows and Expanded false gives 0 rows. ShortName and
        /// InstancesCount are not copied.
        /// </summary>
        public CustomersList(CustomersList customer, bool isUpdateList)
        {
            this.UID_Customer = customer.UID_Customer;
            this.Name_Customer = customer.Name_Customer;
            this.Email_Customer = customer.Email_Customer;
            this.Expanded = customer.Expanded;
            if (this.Expanded && isUpdateList == true)
            {
                foreach (var instance in customer)
                {
                    // Each row is a new object, so changing IsSelected on the copy does not touch
                    // the source row; UID_Customer comes from this group.
                    Instances newInstance = new Instances
                    {
                        UID_Instance = instance.UID_Instance,
                        Name_Instance = instance.Name_Instance,
                        Description_Instance = instance.Description_Instance,
                        IsSelected = instance.IsSelected,
                        UID_Customer = this.UID_Customer
                    };
                    this.Add(newInstance);
                }
            }
        }

        public CustomersList()
        { }

        /// <summary>
        /// Builds a group from a service customer, creating one row per instance; a null or empty
        /// Instances list gives an empty group.
        /// </summary>
        public CustomersList(CustomerDataResponse customer)
        {
            this.UID_Customer = customer.UID_Customer;
            this.Name_Customer = customer.Name_Customer;
            this.Email_Customer = customer.Email_Customer;
            if (customer.Instances != null && customer.Instances.Any())
            {
                foreach (var instance in customer.Instances)
                {
                    // The first letter of each name is made upper case, so "pump" becomes "Pump".
                    // This needs every Name_Instance to be non-null and at least one character
                    // long.
                    Instances newInstance = new Instances
                    {
                        UID_Instance = instance.UID_Instance,
                        Name_Instance = (char.ToUpper(instance.Name_Instance[0]) + instance.Name_Instance.Substring(1)),
                        Description_Instance = instance.Description_Instance,
                        IsSelected = instance.IsSelected,
                        UID_Customer = this.UID_Customer
                    };                   
                    this.Add(newInstance);
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// One entry of a create request: a perspective type, an id and the instance ids chosen under
    /// it.
    /// </summary>
    public class NewPerspective
    {
        public string perspectiveType { get; set; }
        public string id { get; set; }
        public List<string> instanceId { get; set; }
    }

    public class CreatedPerspective
    {
        public string name { get; set; }
        public List<NewPerspective> perspectiveData { get; set; }
    }

    /// <summary>
    /// The request body, with the named perspective under "customPerspective".
    /// </summary>
    public class CreatePerspectiveData
    {
        public CreatedPerspective customPerspective { get; set; }
    }

    public class PerspectiveResponse
    {
        public string success { get; set; }
    }

    public class CreatePerspectiveResponse
    {
        public PerspectiveResponse Perspective { get; set; }
    }

    /// <summary>
    /// Reads the JSON field "isPerspectiveDeleted"; a missing field leaves the value false.
    /// </summary>
    public class DeletePerspectiveResponse
    {
        [JsonProperty("isPerspectiveDeleted")]
        public bool IsPerspectiveDeleted { get; set; }
    }
}
