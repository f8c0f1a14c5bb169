// Stand-in for the generated IO.Swagger client's Configuration and ApiClient (not in the
// repository): the base path, the default headers every call sends, and the token handler.
using System;
using System.Collections.Generic;

namespace IO.Swagger.Client
{
    public class ApiClient
    {
        Action tokenHandler;

        /// <summary>Called when the server no longer knows the bearer token.</summary>
        public void SetTokenHandler(Action handler) { tokenHandler = handler; }

        internal void TokenExpired() => tokenHandler?.Invoke();
    }

    public class ApiException : Exception
    {
        public ApiException(int errorCode, string message) : base(message) { }
    }

    public class Configuration
    {
        public static Configuration Default { get; set; } = new Configuration();
        public string BasePath { get; set; } = "http://localhost/api/v1";
        public Dictionary<string, string> DefaultHeader { get; } = new Dictionary<string, string>();
        public ApiClient ApiClient { get; } = new ApiClient();
    }
}
