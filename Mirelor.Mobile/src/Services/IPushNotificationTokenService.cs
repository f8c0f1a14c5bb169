using System.Threading.Tasks;
using IO.Swagger.Api;
using IO.Swagger.Client;
using IO.Swagger.Model;
using Mirelor.Mobile.Models;
using System.Net.Http;

namespace Mirelor.Mobile.Services
{
    /// <summary>
    /// Sending and deleting a token return a ServiceResponse; StoreFCMToken returns a bare Task.
    /// </summary>
    public interface IPushNotificationTokenService
    {
        /// <summary>
        /// Send fcm token
        /// </summary>
        Task<ServiceResponse<PushNotificationTokenResponse>> PostFCMToken(string fcmToken);

        /// <summary>
        /// Delete old fcm token
        /// </summary>
        Task<ServiceResponse<PushNotificationTokenResponse>> DeleteFCMToken(string id);
  
        /// <summary>
        /// Store fcm token into db
        /// </summary>
        Task StoreFCMToken(string token);
    }
}
