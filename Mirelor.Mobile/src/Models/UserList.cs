/*
 * Users as listed for assigning alerts: a SQLite row with a derived full name and image, the
 * service's list wrapper, and the request and reply shapes for assigning an alert to a user.
 */
using Mirelor.Mobile.Helpers;
using SQLite;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Mirelor.Mobile.Models
{
    public class UserList
    {
        [PrimaryKey]
        public string UID_User { get; set; }

        public string First_Name { get; set; }

        public string Last_Name { get; set; }

        public string Email_User { get; set; }

        public string Contact_Number { get; set; }

        public string Profile_Image { get; set; }

        public bool Status_User { get; set; }

        /// <summary>
        /// An assignment type held in memory only, not stored.
        /// </summary>
        [Ignore]
        public AssignAlertType assignAlertType { get; set; }

        public string Fullname
        {
            get
            {
                // Joins the names with one space, so "Ana" and "Li" give "Ana Li"; a null name
                // counts as empty, so a missing last name leaves a trailing space.
                return First_Name + " " + Last_Name;
            }
        }

        /// <summary>
        /// Uses the same order as User.UserImage: the app image URL for the signed-in user, then
        /// Profile_Image, then the bundled icon.
        /// </summary>
        [Ignore]
        public ImageSource UserImage
        {
            get
            {
                string userID = Application.Current.Properties["userId"] as string;
                if (!string.IsNullOrEmpty(GlobalConstants.UserImageUrl) && userID.Equals(UID_User))
                {
                    return ImageSource.FromUri(new System.Uri(GlobalConstants.UserImageUrl));
                }
                else if (!string.IsNullOrEmpty(Profile_Image))
                {
                    return ImageSource.FromUri(new System.Uri(Profile_Image));
                }
                else
                {
                    return ImageSource.FromFile("UserIcon");
                }
            }
        }
    }

    public class UserListResponse
    {
        public List<UserList> userList { get; set; }
    }

    public class AssignedAlertResponse
    {
        public string Message { get; set; }
    }

    /// <summary>
    /// Request body naming the user and the alert to assign.
    /// </summary>
    public class AssignAlertModel
    {
        public string userId { get; set; }
        public string alertId { get; set; }
    }

    public class Wrapper
    {

    }
}
