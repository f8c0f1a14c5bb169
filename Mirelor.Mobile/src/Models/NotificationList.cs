/*
 * A notification as stored in SQLite and returned by the service, with a list wrapper whose JSON
 * field is "notificationList" and a small message model carrying the assigning user.
 */
using Mirelor.Mobile.Helpers;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Mirelor.Mobile.Models
{
    public class NotificationList
    {
        /// <summary>
        /// UID_Notification is the SQLite key for notification rows.
        /// </summary>
        [PrimaryKey]
        public string UID_Notification { get; set; }

        public string UID_User { get; set; }

        public string UID_Alert { get; set; }

        public string Title_Notification { get; set; }

        public string Description_Notification { get; set; }

        public DateTime Created_Date { get; set; }
        public DateTime Updated_Date { get; set; }

        public bool isDeleted { get; set; }

        /// <summary>
        /// Kept out of the table. It returns the signed-in user's image URL when that URL is set
        /// and the notification belongs to the signed-in user; any other case gets the bundled
        /// "UserIcon". This model has no Profile_Image fallback.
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
                else
                {
                    return ImageSource.FromFile("UserIcon");
                }
            }
        }
    }

    public class NotificationListResponse
    {
        /// <summary>
        /// Maps the JSON field "notificationList" onto this list.
        /// </summary>
        [JsonProperty("notificationList")]
        public List<NotificationList> NotificationList { get; set; }
    }

    public class NotificationModel
    {
        public string Message { get; set; }
        public string AssignedBy { get; set; }
    }
}
