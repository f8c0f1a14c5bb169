/*
 * Models for alerts: an alert row stored in SQLite, plus wrapper and display types for alert
 * lists, alert details, comment replies and the rows of a comment view. Related rule, instance and
 * user objects are attached in memory only, and the alert derives its display dates and user image
 * from its own fields.
 */
using System;
using System.Collections.Generic;
using SQLite;
using Xamarin.Forms;
using Mirelor.Mobile.Helpers;

namespace Mirelor.Mobile.Models
{
    public class AlertData
    {
        /// <summary>
        /// UID_Alert is the SQLite key, so saving a second alert with the same id collides with the
        /// stored row.
        /// </summary>
        [PrimaryKey]
        public string UID_Alert { get; set; }


        public string UID_Instance { get; set; }

        public string UID_Rule { get; set; }

        public string Message_Alert { get; set; }

        public int Status { get; set; }

        public string Assigned_To { get; set; }

        public bool IsAllIssues { get; set; }

        public DateTime Created_Date { get; set; }

        /// <summary>
        /// Treats Created_Date as UTC whatever its Kind, shifts it into the device's local zone and
        /// formats it with the app's general date pattern.
        /// </summary>
        public string CreatedDate
        {
            get
            {
                DateTimeWithZone currentZone = new DateTimeWithZone(Created_Date, TimeZoneInfo.Local);
                return currentZone.CurrentDateTime.ToString(GlobalConstants.GeneralDateTimeFormat);
            }
        }

        public DateTime Updated_Date { get; set; }
        /// <summary>
        /// Same conversion as CreatedDate, applied to Updated_Date.
        /// </summary>
        public string UpdatedDate
        {
            get
            {
                DateTimeWithZone currentZone = new DateTimeWithZone(Updated_Date, TimeZoneInfo.Local);
                return currentZone.CurrentDateTime.ToString(GlobalConstants.GeneralDateTimeFormat);
            }
        }

        /// <summary>
        /// The Ignore attribute keeps these linked objects out of the SQLite table, so after a load
        /// from the database they are null until code sets them.
        /// </summary>
        [Ignore]
        public Rule Rule { get; set; }

        [Ignore]
        public Instance Instance { get; set; }

        [Ignore]
        public UserList User { get; set; }

        /// <summary>
        /// Chooses the image in this order: with no User, the bundled "UserIcon"; when User is the
        /// signed-in user and a user image URL is set, that URL; when User has no Profile_Image,
        /// the icon; otherwise Profile_Image as a URI.
        /// </summary>
        [Ignore]
        public ImageSource UserImage
        {
            get
            {
                // The "as" cast gives null when the stored value is not a string, and null then
                // matches no User.UID_User.
                string userID = Application.Current.Properties["userId"] as string;
                if (User != null)
                {
                    if (!string.IsNullOrEmpty(GlobalConstants.UserImageUrl) && userID == User.UID_User)
                    {
                        return ImageSource.FromUri(new System.Uri(GlobalConstants.UserImageUrl));
                    }
                    else if (string.IsNullOrEmpty(User.Profile_Image))
                    {
                        return ImageSource.FromFile("UserIcon");
                    }
                    else
                    {
                        return ImageSource.FromUri(new System.Uri(User.Profile_Image));
                    }
                }
                return ImageSource.FromFile("UserIcon");
            }
        }

        [Ignore]
        public List<AlertComment> AlertComments { get; set; }
    }

    /// <summary>
    /// Wraps an alert collection under the property name "task".
    /// </summary>
    public class AlertDataList
    {
        public System.Collections.ObjectModel.ObservableCollection<AlertData> task { get; set; }
    }

    public class AlertDetailsResponse
    {
        public TaskDetail task { get; set; }
    }

    public class CommentResponse
    {
        public string Message { get; set; }
    }

    /// <summary>
    /// One display row of an alert's detail and comment view; the flags choose which parts of the
    /// row are shown.
    /// </summary>
    public class AlertDetails
    {
        public string CommentId { get; set; }
        public string Title { get; set; }

        public bool IsImage { get; set; }

        public bool IsExpand { get; set; }

        public bool IsUserName { get; set; }

        public bool IsLine { get; set; }

        public int ImgHeight { get; set; }

        public int ImgWidth { get; set; }

        public ImageSource ImgSource { get; set; }

        public string Desc { get; set; }

        public string EditText { get; set; }

        public bool isEdited { get; set; }
        public string CommentDateTime { get; set; }

        public string Comment_Data { get; set; }

        public string Fullname { get; set; }

        public Thickness DesignMargin { get; set; }

        public string CommentTitle { get; set; }

        public string UserId { get; set; }
    }
}
