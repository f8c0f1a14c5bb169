/*
 * Holds process-wide values as static members. These are mutable strings, flags and images that
 * any code can read or overwrite, plus const date formats, language codes and file names. Each
 * mutable static holds one value for the whole process and gets its initial value when the type
 * first initializes, so a change made on one screen is what every later reader gets. The const
 * members are compiled into the code that uses them and never change at run time.
 */
using SkiaSharp;
using Xamarin.Forms;
using Mirelor.Mobile.Translations;

namespace Mirelor.Mobile.Helpers
{
    public class GlobalConstants
    {
        public static string FCMToken = string.Empty;
        public static string EmailRegex = "^([\\w\\.\\-]+)@([\\w\\-]+)((\\.(\\w){2,})+)$";
        public static string UserAccessToken = string.Empty;
        public static string InstanceId = string.Empty;
        public static string AlertId = string.Empty;
        public static string AssignedName = string.Empty;
        public static string UserId = string.Empty;
        public static string EmailId = string.Empty;
        /// <summary>
        /// Day, month and four-digit year joined by slashes, then a 24-hour time with seconds.
        /// </summary>
        public const string GeneralDateTimeFormat = "dd/MM/yyyy HH:mm:ss";
        public const string DateTimeFormat = "dd MMM yyyy HH:mm";
        public const string DateFormat = "dd MMM yyyy";
        public const string TimeFormat = "HH:mm";
        /// <summary>
        /// "T" is not a format specifier, so it is copied as a literal between date and time. "fff"
        /// adds three digits of milliseconds.
        /// </summary>
        public const string ServiceDateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fff";
        public const string NotificationDateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// The month is written out in full and there is no year. "h" gives a 12-hour clock without
        /// a leading zero, and "tt" adds the AM/PM designator.
        /// </summary>
        public const string CreatedDateTimeFormat = "MMMM dd h:mm tt";
        public static string FileName = "UserProfile.png";
        public static string FolderName = "MirelorData";
        public static string CommentId = string.Empty;
        public static string NotificationDate = "2019-02-26 13:26:03";
        /// <summary>
        /// English and the default short code are the same value, so choosing the default picks
        /// English.
        /// </summary>
        public const string EnglishShortcode = "en";
        public const string DutchShortcode = "nl";
        public const string DefaultShortcode = "en";
        /// <summary>
        /// A culture name with a region, unlike the two-letter short codes above.
        /// </summary>
        public const string DefaultEnglishcode = "en-US";
        public const string DbName = "Mirelor.db3";
        public static string DirectoryName = "MirelorPics";
        public static string AssignedTo = string.Empty;
        public static string AssignedUserId = string.Empty;
        /// <summary>
        /// Prepended to base64 JPEG data to form a data URI that image loaders can read as a
        /// source.
        /// </summary>
        public static string Base64Prefix = "data:image/jpeg;base64,";
        public static string UserImageUrl = string.Empty;
        public static string payloadLarge = "Payload Too Large";
        public static string RefreshNotification = "RefreshNotification";
        public static string ShowEdit = "ShowEdit";
        public static string HideEdit = "HideEdit";
        public const int NotificationDaysCount = 7;
        public static string PerspectiveStyleId = "Cust_Img";
        public static string IssuesStyleId = "Issues_Img";
        public static string NotificationStyleId = "Notifications_Img";
        public static string UserStyleId = "User_Img";
        public static string SubIssuesStyleId = "SubLabel";
        public static string User = "user";
        public static string Customer = "customer";
        public static string Perspective = "perspective";
        /// <summary>
        /// The cropped bitmap and its image source share one slot each. Whoever writes last
        /// replaces what an earlier crop stored.
        /// </summary>
        public static SKBitmap croppedBitmap;
        public static ImageSource croppedImage = null;
        public const double LongDelay = 10;
        public const double ShortDelay = 6;
        public static string NotificationData = "";
        /// <summary>
        /// Read from Translations once when the type initializes. The field keeps that text until
        /// it is reassigned.
        /// </summary>
        public static string LoadingMessage = Translations.Translations.LoaderMsg;
        public static string DevelopmentURL = "https://dev-api.example/api/v1";
        public static string ProductionURL = "https://api.example/api/v1";
        public static string PreProductionURL = "http://preproduction-api.example/api/v1";
        public static bool IsChangePassword = false;
        public static bool IsCustomers = false;
        public static bool IsNotification = false;
        public static bool IsFromMainActivity = false;
        public static bool IsPerspectivesLoad = false;
        public static bool IsIssuesLoad = false;
        public static bool IsNotificationsLoad = false;
        public static bool IsAlertsClear = false;

        public static bool IsFromMainPage= false;
        /// <summary>
        /// Selects the release mode and starts as production.
        /// </summary>
        public static ReleaseMode Mode = ReleaseMode.Production;
    }
}
