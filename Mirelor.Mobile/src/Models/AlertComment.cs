/*
 * Models comments on an alert. AlertComment is a SQLite row keyed by its own id and linked to an
 * alert and a user by id. UserComments carries the poster's profile for display and is not stored
 * with the row.
 */
using Mirelor.Mobile.Helpers;
using SQLite;
using System;

namespace Mirelor.Mobile.Models
{
    /// <summary>
    /// UserComments
    /// </summary>
    public class UserComments
    {
        public string First_Name { get; set; }
        public string Last_Name { get; set; }
        public string Fullname { 
            get { 
                // Concatenation treats null as empty, so a First_Name of "Ann" with no last name
                // gives "Ann " with a trailing space.
                return First_Name + " " + Last_Name;
            } 
        }
        public string Email_User { get; set; }
        public string Contact_Number { get; set; }
        public string Profile_Image { get; set; }
        public bool Status_User { get; set; }
    }

    /// <summary>
    /// AlertComment Model
    /// </summary>
    public class AlertComment
    {
        [PrimaryKey]
        public string UID_AlertComment { get; set; }
        public string UID_Alert { get; set; }
        public string UID_User { get; set; }
        
        public string Comment_Data { get; set; }
        public DateTime Created_Date { get; set; }
        public DateTime Updated_Date { get; set; }
        public bool isEdited { get; set; }
        [Ignore]
        public UserComments User { get; set; }
        public string CommentDateTime { get { return Created_Date.ToString(GlobalConstants.CreatedDateTimeFormat); } }
    }
}
