/*
 * Account contract covering email/password and SSO login that return UserData, password reset and
 * change, a notify-me flag, upload, fetch and deletion of the user image, and local wipes of the
 * SQLite data and the cache, plus logout. Remote calls wrap their results in ServiceResponse.
 */
using System.Threading.Tasks;
using IO.Swagger.Api;
using IO.Swagger.Client;
using IO.Swagger.Model;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Models;
using Mirelor.Mobile.DependencyServices;
using Mirelor.Mobile.Services.Database;

namespace Mirelor.Mobile.Services
{
    public interface IAuthenticationService
    {
        Task<ServiceResponse<UserData>> Login(string email, string password);
        /// <summary>
        /// Unlike the other calls, this takes a token and returns the model directly, not wrapped
        /// in ServiceResponse.
        /// </summary>
        Task<MSUserModel> RefreshMSUserDataAsync(string token);
        Task<ServiceResponse<UserData>> SSOLoginAuth(SSOLoginParams SSOModel);
        Task<ServiceResponse<ForgotAndUpdatePasswordData>> ForgotPassword(string email);
        Task<ServiceResponse<ForgotAndUpdatePasswordData>> UpdatePassword(string currentPassword, string newPassword);
        Task<ServiceResponse<StringResponse>> NotifyMe(bool isNotifyMe);
        /// <summary>
        /// The image is passed as a string, not as bytes.
        /// </summary>
        Task<ServiceResponse<StringResponse>> UploadUserImage(string image);
        Task<ServiceResponse<GetImageResponse>> GetUserImage();
        Task<ServiceResponse<StringResponse>> DeleteUserImage();
        /// <summary>
        /// Like Logout, both local wipes complete once the tables are empty.
        /// </summary>
        Task ClearSqLiteData();
        Task ClearCache();
        Task Logout();
    }
}
