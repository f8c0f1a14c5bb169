// Stand-in for Microsoft.Identity.Client (MSAL.NET), the Microsoft sign-in service and Microsoft
// Graph. The served package runs its desktop build here: its interactive sign-in needs the real
// sign-in service and accepts only a loopback redirect off Android, so the app's prompt cannot
// run. Here the sign-in service's account chooser shows on the stand-in device as a dialog listing
// the accounts of directory.json; a pick issues a token for that account, and Graph
// (https://graph.microsoft.com/v1.0/me, served on the device's network) answers its profile.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.Identity.Client
{
    public interface IAccount
    {
    }

    public interface IPublicClientApplication
    {
        Task<IEnumerable<IAccount>> GetAccountsAsync();
        Task RemoveAsync(IAccount account);
        AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account);
        AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes);
    }

    public class PublicClientApplicationBuilder
    {
        PublicClientApplicationBuilder() { }
        public static PublicClientApplicationBuilder Create(string clientId) => new PublicClientApplicationBuilder();
        public PublicClientApplicationBuilder WithRedirectUri(string redirectUri) => this;
        public PublicClientApplicationBuilder WithIosKeychainSecurityGroup(string keychainSecurityGroup) => this;
        public IPublicClientApplication Build() => new PublicClientApplication();
    }

    /// <summary>Holds the accounts signed in with it, each with the token the service issued.</summary>
    class PublicClientApplication : IPublicClientApplication
    {
        readonly List<Account> accounts = new List<Account>();

        public Task<IEnumerable<IAccount>> GetAccountsAsync()
        {
            lock (accounts)
                return Task.FromResult<IEnumerable<IAccount>>(accounts.ToList());
        }

        public Task RemoveAsync(IAccount account)
        {
            lock (accounts)
                accounts.Remove(account as Account);
            return Task.CompletedTask;
        }

        public AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account) =>
            new AcquireTokenSilentParameterBuilder(() =>
            {
                lock (accounts)
                    if (account == null || !accounts.Contains(account))
                        throw new MsalUiRequiredException("user_null", "No account is signed in; the user must sign in.");
                return Task.FromResult(new AuthenticationResult(((Account)account).Token));
            });

        public AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes) =>
            new AcquireTokenInteractiveParameterBuilder(async () =>
            {
                var account = await SignInService.Choose();
                lock (accounts)
                    accounts.Add(account);
                return new AuthenticationResult(account.Token);
            });
    }

    class Account : IAccount
    {
        public string Token { get; set; }
    }

    public abstract class AbstractAcquireTokenParameterBuilder
    {
        readonly Func<Task<AuthenticationResult>> execute;
        internal AbstractAcquireTokenParameterBuilder(Func<Task<AuthenticationResult>> execute) { this.execute = execute; }
        public Task<AuthenticationResult> ExecuteAsync() => execute();
    }

    public class AcquireTokenSilentParameterBuilder : AbstractAcquireTokenParameterBuilder
    {
        internal AcquireTokenSilentParameterBuilder(Func<Task<AuthenticationResult>> execute) : base(execute) { }
    }

    public class AcquireTokenInteractiveParameterBuilder : AbstractAcquireTokenParameterBuilder
    {
        internal AcquireTokenInteractiveParameterBuilder(Func<Task<AuthenticationResult>> execute) : base(execute) { }
        public AcquireTokenInteractiveParameterBuilder WithParentActivityOrWindow(object parent) => this;
    }

    public class AuthenticationResult
    {
        internal AuthenticationResult(string accessToken) { AccessToken = accessToken; }
        public string AccessToken { get; }
    }

    public class MsalUiRequiredException : Exception
    {
        public MsalUiRequiredException(string errorCode, string errorMessage) : base(errorMessage) { }
    }

    public class MsalClientException : Exception
    {
        public MsalClientException(string errorCode, string errorMessage) : base(errorMessage) { }
    }

    /// <summary>The Microsoft sign-in service and Graph: the directory's accounts and the tokens
    /// issued to them.</summary>
    static class SignInService
    {
        static readonly JArray directory;
        static readonly Dictionary<string, JObject> tokens = new Dictionary<string, JObject>();

        static SignInService()
        {
            using (var stream = typeof(SignInService).Assembly.GetManifestResourceStream("Microsoft.Identity.Client.directory.json"))
            using (var reader = new System.IO.StreamReader(stream))
                directory = JArray.Parse(reader.ReadToEnd());
            Xamarin.Essentials.Network.Serve("graph.microsoft.com", Graph);
        }

        /// <summary>The account chooser: one button per account of the directory, and Cancel.</summary>
        internal static async Task<Account> Choose()
        {
            var names = directory.Select(a => (string)a["userPrincipalName"]).ToList();
            var answer = await Xamarin.Forms.Dialogs.Choose("Pick an account", "Cancel", names);
            if (!names.Contains(answer))
                throw new MsalClientException("authentication_canceled", "The sign-in was cancelled.");
            var token = Guid.NewGuid().ToString("N");
            lock (tokens)
                tokens[token] = (JObject)directory[names.IndexOf(answer)];
            return new Account { Token = token };
        }

        /// <summary>GET /v1.0/me with a bearer token: that account's profile.</summary>
        static HttpResponseMessage Graph(HttpRequestMessage request)
        {
            if (request.RequestUri.AbsolutePath != "/v1.0/me")
                return new HttpResponseMessage(HttpStatusCode.NotFound);
            JObject profile = null;
            var authorization = request.Headers.Authorization;
            if (authorization != null && authorization.Scheme.Equals("bearer", StringComparison.OrdinalIgnoreCase))
                lock (tokens)
                    tokens.TryGetValue(authorization.Parameter ?? "", out profile);
            if (profile == null)
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(profile.ToString()) };
        }
    }
}
