/*
 * Wraps the generated account API client for sign-in, SSO sign-in, password, push-notification and
 * profile-picture calls, and empties the app's local SQLite tables. Each API method builds a
 * request model from its arguments and awaits the client. It turns the reply into a
 * ServiceResponse by serializing it with ToJson and deserializing that JSON, so the two types are
 * matched by JSON property names. Most of these methods catch any exception and return the object
 * ErrorHelper builds from it instead of throwing. RefreshMSUserDataAsync instead calls Microsoft
 * Graph directly, and Logout drops the stored token and header before clearing the cached tables.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Mirelor.Mobile.DependencyServices;
using Mirelor.Mobile.Helpers;
using IO.Swagger.Api;
using IO.Swagger.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Mirelor.Mobile.Models;
using Mirelor.Mobile.Services.Database;
using Mirelor.Mobile.Views.Screens;

namespace Mirelor.Mobile.Services
{
    public class AuthenticationService : IAuthenticationService
    {
        /// <summary>
        /// Generated account API client; every server call here except the Graph profile request
        /// goes through it.
        /// </summary>
        IAccountApi _userApi;
        IPushNotificationTokenService _pushNotificationTokenService;
        /// <summary>
        /// One handle per cached table; DeleteLocalDB empties these one after another, while the
        /// user table is emptied only in ClearSqLiteData.
        /// </summary>
        IDbService<AlertData> _alertsDbService;
        IDbService<Rule> _ruleDbService;
        IDbService<Instance> _instanceDbService;
        IDbService<Customer> _customerDbService;
        IDbService<PerspectiveFilter> _perspectiveFilterDbService;
        IDbService<Priority> _priorityDbService;
        IDbService<User> _userDbService;
        IDbService<AlertComment> _commentsDbService;
        IDbService<UserList> _userListDbService;
        IDbService<InstanceDataResponse> _instanceDataDbService;
        IDbService<CustomerDataResponse> _customerDataDbService;
        IDbService<Perspective> _perspectiveDbService;
        IDbService<Instances> _instancesDbService;
        IDbService<NotificationList> _notificationDbService;
        IDbService<PerspectiveOffline> _perspectiveOfflineDbService;
        IDbService<AlertComment> _alertCommentDbService;
        IDbService<TokenModel> _tokenDbService;

        /// <summary>
        /// Only stores each injected dependency; no table is opened or read during construction.
        /// </summary>
        public AuthenticationService(IAccountApi userApi, IDbService<AlertComment> alertCommentDbService, IDbService<PerspectiveOffline> perspectiveOfflineDbService, IDbService<NotificationList> notificationDbService, IDbService<Instances> instancesDbService, 
            IDbService<Perspective> perspectiveDbService, IDbService<CustomerDataResponse> customerDataDbService, IDbService<InstanceDataResponse> instanceDataDbService, IDbService<AlertData> alertsDbService, 
            IDbService<Rule> ruleDbService, IDbService<Instance> instanceDbService, IDbService<Customer> customerDbService, IDbService<PerspectiveFilter> perspectiveFilterDbService, IDbService<UserList> userListDbService, 
            IDbService<Priority> priorityDbService, IDbService<User> userDbService, IDbService<AlertComment> commentsDbService,IDbService<TokenModel>tokenDbService ,
            IPushNotificationTokenService pushNotificationTokenService)
        {
            _userApi = userApi;
            _pushNotificationTokenService = pushNotificationTokenService;
            _alertsDbService = alertsDbService;
            _instanceDbService = instanceDbService;
            _ruleDbService = ruleDbService;
            _customerDbService = customerDbService;
            _perspectiveFilterDbService = perspectiveFilterDbService;
            _userListDbService = userListDbService;
            _priorityDbService = priorityDbService;
            _userDbService = userDbService;
            _commentsDbService = commentsDbService;
            _customerDataDbService = customerDataDbService;
            _alertCommentDbService = alertCommentDbService;
            _perspectiveOfflineDbService = perspectiveOfflineDbService;
            _notificationDbService = notificationDbService;
            _instancesDbService = instancesDbService;
            _perspectiveDbService = perspectiveDbService;
            _customerDbService = customerDbService;
            _instanceDataDbService = instanceDataDbService;
            _tokenDbService = tokenDbService;
        }

        /// <summary>
        /// Completes once the tables are empty; the user table is cleared here but not by
        /// ClearCache.
        /// </summary>
        public async Task ClearSqLiteData()
        {
            // The user table is emptied first, so if that delete throws, the other tables keep
            // their rows and the exception reaches the caller.
            await _userDbService.DeleteAllAsync();
            await DeleteLocalDB();
        }

        /// <summary>
        /// delete all local data
        /// </summary>
        public async Task ClearCache()
        {
            // Completes once the deletes are done; their exceptions reach the caller.
            await DeleteLocalDB();
        }


        /// <summary>
        /// delete all local db data
        /// </summary>
        private async Task DeleteLocalDB()
        {
            // Deletes run one at a time in this order; if any throws, the later tables keep their
            // rows and the exception passes up through ClearCache, where Logout logs it.
            await _instanceDbService.DeleteAllAsync();
            await _ruleDbService.DeleteAllAsync();
            await _customerDbService.DeleteAllAsync();
            await _perspectiveFilterDbService.DeleteAllAsync();
            await _userListDbService.DeleteAllAsync();
            await _priorityDbService.DeleteAllAsync();
            await _commentsDbService.DeleteAllAsync();
            await _customerDataDbService.DeleteAllAsync();
            await _alertCommentDbService.DeleteAllAsync();
            await _perspectiveOfflineDbService.DeleteAllAsync();
            await _notificationDbService.DeleteAllAsync();
            await _instancesDbService.DeleteAllAsync();
            await _perspectiveDbService.DeleteAllAsync();
            await _customerDbService.DeleteAllAsync();
            await _alertsDbService.DeleteAllAsync();
            await _instanceDataDbService.DeleteAllAsync();
            await _alertsDbService.DeleteAllAsync();
        }

        /// <summary>
        /// This is method will check user authorization
        /// </summary>
        /// <param name="email"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<UserData>> Login(string email, string password)
        {
            // Only the LoginService call is guarded, so any exception from the client or from
            // deserialization becomes an error ServiceResponse instead of propagating.
            ServiceResponse<UserData> response = new ServiceResponse<UserData>();
            LoginParams loginModel = new LoginParams(email, password);
            try
            {
                response = await LoginService(loginModel);
            }
            catch (Exception e)
            {
                return ErrorHelper.GetServiceErrorObject<UserData>(e);
            }
            return response;
        }

        /// <summary>
        /// Has no catch, so client and JSON errors reach the caller; ConfigureAwait(false) lets the
        /// continuation run without returning to the caller's context.
        /// </summary>
        public async Task<ServiceResponse<UserData>> LoginService(IO.Swagger.Model.LoginParams logModel)
        {
            var response = await _userApi.LoginAsync(logModel).ConfigureAwait(false);
            // The ToJson then DeserializeObject round trip converts the generated reply into the
            // app's ServiceResponse<UserData>; properties with no matching JSON name keep their
            // default values.
            return JsonConvert.DeserializeObject<ServiceResponse<UserData>>(response.ToJson());
        }

        /// <summary>
        /// This method calls Recover account request service to recover account
        /// </summary>
        /// <param name="email">email</param>
        //This method will call our api and ask it to send create new password in email
        public async Task<ServiceResponse<ForgotAndUpdatePasswordData>> ForgotPassword(string email)
        {
            ServiceResponse<ForgotAndUpdatePasswordData> response = new ServiceResponse<ForgotAndUpdatePasswordData>();

            ForgotParams forgotModel = new ForgotParams(email);
            try
            {
                // The email is wrapped in the request model and the reply goes through the same
                // JSON round trip as LoginService.
                response = JsonConvert.DeserializeObject<ServiceResponse<ForgotAndUpdatePasswordData>>((await _userApi.ForgotPasswordAsync(forgotModel)).ToJson());

            }
            catch (Exception e)
            {
                return ErrorHelper.GetServiceErrorObject<ForgotAndUpdatePasswordData>(e);
            }
            return response;
        }


        public async Task<ServiceResponse<ForgotAndUpdatePasswordData>> UpdatePassword(string currentPassword, string newPassword)
        {
            ServiceResponse<ForgotAndUpdatePasswordData> response = new ServiceResponse<ForgotAndUpdatePasswordData>();

            UpdatePasswordParams updatePasswordModel = new UpdatePasswordParams(currentPassword, newPassword);
            try
            {
                // Both passwords travel together in one request model; a rejected change comes
                // back inside the ServiceResponse, and only thrown errors take the ErrorHelper
                // path.
                response = JsonConvert.DeserializeObject<ServiceResponse<ForgotAndUpdatePasswordData>>((await _userApi.UpdatePasswordAsync(updatePasswordModel)).ToJson());

            }
            catch (Exception e)
            {
                return ErrorHelper.GetServiceErrorObject<ForgotAndUpdatePasswordData>(e);
            }
            return response;
        }

        public async Task<ServiceResponse<StringResponse>> NotifyMe(bool isNotifyMe)
        {
            ServiceResponse<StringResponse> response = new ServiceResponse<StringResponse>();

            // The flag is sent as given, so the same call serves both turning notifications on and
            // turning them off.
            GetPushNotificationParams pushModel = new GetPushNotificationParams(isNotifyMe);
            try
            {
                response = JsonConvert.DeserializeObject<ServiceResponse<StringResponse>>((await _userApi.GetPushNotificationAsync(pushModel)).ToJson());
            }
            catch (Exception e)
            {

                return ErrorHelper.GetServiceErrorObject<StringResponse>(e);
            }
            return response;
        }

        /// <summary>
        /// remove the access token and clear local data
        /// </summary>
        public async Task Logout()
        {
            try
            {
                // Removing the header from the shared default configuration makes later
                // generated-client calls go out without an Authorization header.
                IO.Swagger.Client.Configuration.Default.DefaultHeader.Remove("Authorization");

                if (Application.Current.Properties.ContainsKey("accessToken"))
                {
                    Application.Current.Properties.Remove("accessToken");
                }

                // Awaited, so the local tables are empty before Logout finishes.
                await this.ClearCache();

                // Persists the token removal; because it runs after ClearCache, a failing table
                // delete jumps to the catch first and the removal stays in memory only.
                await Application.Current.SavePropertiesAsync();

                // The platform picture service deletes the locally stored profile image, and the
                // global image URL is then reset to empty.
                DependencyService.Get<IPicture>().DeletePath();
                GlobalConstants.UserImageUrl = string.Empty;

            }
            catch (Exception err)
            {
                // Every failure in Logout is logged and swallowed, so the returned task completes
                // normally while the steps after the failing one are skipped.
                ErrorHelper.Write(err);
            }
        }

        public async Task<ServiceResponse<StringResponse>> UploadUserImage(string image)
        {
            ServiceResponse<StringResponse> response = new ServiceResponse<StringResponse>();

            PostProfilePicture profilePictureModel = new PostProfilePicture(image);
            try
            {
                response = JsonConvert.DeserializeObject<ServiceResponse<StringResponse>>((await _userApi.PostProfilePictureAsync(profilePictureModel)).ToJson());
            }
            catch (Exception e)
            {
                return ErrorHelper.GetServiceErrorObject<StringResponse>(e);
            }
            return response;
        }

        public async Task<ServiceResponse<GetImageResponse>> GetUserImage()
        {
            ServiceResponse<GetImageResponse> response = new ServiceResponse<GetImageResponse>();

            try
            {
                // Takes no arguments; the same JSON round trip applies, and errors come back as an
                // ErrorHelper object rather than an exception.
                response = JsonConvert.DeserializeObject<ServiceResponse<GetImageResponse>>((await _userApi.GetProfilePictureAsync()).ToJson());
            }
            catch (Exception e)
            {
                return ErrorHelper.GetServiceErrorObject<GetImageResponse>(e);
            }
            return response;
        }

        public async Task<ServiceResponse<StringResponse>> DeleteUserImage()
        {
            ServiceResponse<StringResponse> response = new ServiceResponse<StringResponse>();

            try
            {
                response = JsonConvert.DeserializeObject<ServiceResponse<StringResponse>>((await _userApi.RemoveProfilePictureAsync()).ToJson());
            }
            catch (Exception e)
            {
                return ErrorHelper.GetServiceErrorObject<StringResponse>(e);
            }
            return response;
        }
        /// <summary>
        /// Reads the signed-in account's profile from Microsoft Graph with a plain HttpClient,
        /// bypassing the generated client and its default headers.
        /// </summary>
        public async Task<MSUserModel> RefreshMSUserDataAsync(string token)
        {
            // A new HttpClient is created per call; nothing here catches network or parse errors,
            // so they reach the caller.
            var client = new HttpClient();
            var req = new HttpRequestMessage(HttpMethod.Get, "https://graph.microsoft.com/v1.0/me");
            // The token is sent unchanged as a bearer credential, so the caller must pass a token
            // that Graph accepts.
            req.Headers.Authorization = new AuthenticationHeaderValue("bearer", token);
            var response = await client.SendAsync(req);
            // The body is read before the status check even though it is parsed only on success.
            var content = await response.Content.ReadAsStringAsync();
            if (response.IsSuccessStatusCode)
            {
                // Each of the five fields is read with the JObject indexer; a key missing from the
                // reply makes the indexer yield null, and the ToString call then throws.
                var jobject = Newtonsoft.Json.Linq.JObject.Parse(content);
                return new MSUserModel
                {
                    DisplayName = jobject["displayName"].ToString(),
                    GivenName = jobject["givenName"].ToString(),
                    Id = jobject["id"].ToString(),
                    Surname = jobject["surname"].ToString(),
                    UserPrincipalName = jobject["userPrincipalName"].ToString()
                };
            }

            // Any non-success status, such as a 401 for an expired token, yields null rather than
            // an exception, so callers must check for null.
            return null;
        }



        /// <summary>
        /// Follows the same pattern as Login, with the SSO request model passed through unchanged;
        /// no token or header is stored here.
        /// </summary>
        public async Task<ServiceResponse<UserData>> SSOLoginAuth(SSOLoginParams SSOModel)
        {
            ServiceResponse<UserData> response = new ServiceResponse<UserData>();

            try
            {

                response = JsonConvert.DeserializeObject<ServiceResponse<UserData>>((await _userApi.SsoLoginAsync(SSOModel)).ToJson());
            }
            catch (Exception e)
            {
                return ErrorHelper.GetServiceErrorObject<UserData>(e);
            }
            return response;
        }
    }
}
