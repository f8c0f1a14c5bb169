/*
 * Registers and removes the device's FCM push token on the server, and keeps the current token in
 * a local table. Post and delete wrap the token in TokenParams, call the generated API, and
 * convert its result to the app's ServiceResponse through JSON; any exception becomes an error
 * response. StoreFCMToken writes locally only and uses insert-or-replace.
 */
using Mirelor.Mobile.Helpers;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Mirelor.Mobile.Services.Database;
using Mirelor.Mobile.Models;
using IO.Swagger.Api;
using IO.Swagger.Model;
using Newtonsoft.Json;

namespace Mirelor.Mobile.Services
{
    /// <summary>
    /// PushNotificationTokenService
    /// </summary>
    public class PushNotificationTokenService: IPushNotificationTokenService
    {
        /// <summary>
        /// On an instance built with the parameterless constructor, this field and the table
        /// service stay null.
        /// </summary>
        IPushNotificationTokenApi _pushNotificationTokenApi;
        IDbService<TokenModel> _tokenDbService;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pushNotificationTokenApi">FCM API Resource</param>
        /// <param name="tokenDbService">FCM Database Resource</param>
        public PushNotificationTokenService(IPushNotificationTokenApi pushNotificationTokenApi, IDbService<Models.TokenModel> tokenDbService)
        {
            _pushNotificationTokenApi = pushNotificationTokenApi;
            _tokenDbService = tokenDbService;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PushNotificationTokenService()
        {
        }


        /// <summary>
        /// Delete FCM Token
        /// </summary>
        /// <param name="fcmToken"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<Mirelor.Mobile.Models.PushNotificationTokenResponse>> DeleteFCMToken(string fcmToken)
        {
            try
            {
                TokenParams tokenParams = new TokenParams(fcmToken);

                // ConfigureAwait(false) lets the rest run off the calling thread; nothing after it
                // touches the UI.
                dynamic response = await _pushNotificationTokenApi.RemoveFCMTokenAsync(tokenParams).ConfigureAwait(false);
                // The response is serialized with ToJson and read back, so only fields whose names
                // match the app's model carry over.
                var result = JsonConvert.DeserializeObject<ServiceResponse<Mirelor.Mobile.Models.PushNotificationTokenResponse>>(response.ToJson());
                return result;
            }
            catch (Exception e)
            {
                // A failed removal is reported as an error response, never thrown.
                return ErrorHelper.GetServiceErrorObject<Mirelor.Mobile.Models.PushNotificationTokenResponse>(e);
            }
        }


        /// <summary>
        /// Post FCM Token
        /// </summary>
        /// <param name="fcmToken"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<Mirelor.Mobile.Models.PushNotificationTokenResponse>> PostFCMToken(string fcmToken)
        {
            try
            {
                TokenParams tokenParams = new TokenParams(fcmToken);

                // Same flow as removal: wrap the token, call the API, convert the JSON result.
                dynamic response = await _pushNotificationTokenApi.PostFCMTokenAsync(tokenParams).ConfigureAwait(false);
                var result = JsonConvert.DeserializeObject<ServiceResponse<Mirelor.Mobile.Models.PushNotificationTokenResponse>>(response.ToJson());
                return result;
            }
            catch (Exception e)
            {
                return ErrorHelper.GetServiceErrorObject<Mirelor.Mobile.Models.PushNotificationTokenResponse>(e);
            }
        }

        /// <summary>
        /// Keeps one row (Id 0): a refreshed token replaces the one stored before.
        /// </summary>
        public async Task StoreFCMToken(string token)
        {
            TokenModel tokenModel = new TokenModel();
            tokenModel.Token = token;

            // No catch here, so a database error reaches the caller, unlike with the two API
            // methods.
            await _tokenDbService.InsertOrReplaceAsync(tokenModel);
        }
    }
}
