/*
 * The signed-in user's account: a SQLite row that is also read from JSON, the login reply that
 * wraps it with access and refresh tokens, the login request body, and the reply to a password
 * change. The user's image is worked out from the stored fields and the app's current user id.
 */
using Mirelor.Mobile.Helpers;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Dynamic;
using Xamarin.Forms;

namespace Mirelor.Mobile.Models
{
    public class User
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
        /// These flags carry explicit camelCase JSON names, while the other fields rely on
        /// Json.NET's default name matching.
        /// </summary>
        [JsonProperty("isTempPassword")]
        public bool IsTempPassword { get; set; }

        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }

        [JsonProperty("isNotifyMe")]
        public bool IsNotifyMe { get; set; }

        /// <summary>
        /// Kept out of the table. It uses the app's user image URL when one is set and this is the
        /// signed-in user, then Profile_Image as a URI when present, and otherwise the bundled
        /// "UserIcon".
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
                    return ImageSource.FromUri(new Uri(Profile_Image));
                }
                else
                {
                    return ImageSource.FromFile("UserIcon");
                }
            }
        }
    }

    public class ForgotAndUpdatePasswordData
    {
        [JsonProperty("message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// The login reply: an access token, a refresh token and the user record.
    /// </summary>
    public class UserData
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("refreshToken")]
        public string RefreshToken { get; set; }

        [JsonProperty("user")]
        public User User { get; set; }
    }

    /// <summary>
    /// Serialized as "email" and "password".
    /// </summary>
    public class LoginModel
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }
}
