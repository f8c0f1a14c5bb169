/*
 * Holds the service's reply message for a push token upload, and a token stored in SQLite under a
 * numeric key.
 */
using SQLite;

namespace Mirelor.Mobile.Models
{
    public class PushNotificationTokenResponse
    {
        public string message { get; set; }
    }

    public class TokenModel
    {
        [PrimaryKey]
        public long Id { get; set; }
        public string Token { get; set; }

    }
}
