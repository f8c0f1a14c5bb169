/*
 * Boots the Xamarin.Forms app. The constructor builds the MSAL public client, opens the shared
 * SQLite connection and starts creating local tables, sets the English culture, and points the
 * Swagger API client at the base URL for the current release mode. It then picks the first page by
 * whether an access token is stored. The API client is handed HandleTokenExpiry, which drops the
 * bearer header and stored properties and sends the user back to the login page. Static fields
 * hold the auth client, database connection and settings used across the app.
 */
using Mirelor.Mobile.DependencyServices;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Models;
using Mirelor.Mobile.Translations;
using Mirelor.Mobile.Views;
using Mirelor.Mobile.Views.Screens;
using IO.Swagger.Api;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Identity.Client;
using SQLite;
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mirelor.Mobile
{
    public partial class App : Xamarin.Forms.Application
    {
        /// <summary>
        /// Built once in the constructor and null until an App has been constructed.
        /// </summary>
        public static IPublicClientApplication PCA = null;
        private static readonly AsyncLock Mutex = new AsyncLock();
        public static string ClientID = "00000000-0000-0000-0000-000000000000";
        public static string[] Scopes = { "User.Read" };
        public static string Username = string.Empty;
        /// <summary>
        /// Assigned before CreateTablesAsync starts, because that method reads it.
        /// </summary>
        public static SQLiteAsyncConnection _connection;
        public static object ParentWindow { get; set; }
        public App()
        {
            InitializeComponent();
            // The redirect URI puts the client ID into a custom scheme,
            // msal{ClientID}://MirelorAuth, so the sign-in response comes back to this app.
            PCA = PublicClientApplicationBuilder.Create(ClientID)
                .WithRedirectUri("msal" + ClientID + "://MirelorAuth")
                .WithIosKeychainSecurityGroup("com.microsoft.adalcache")
                .Build();
            _connection = new SQLiteAsyncConnection(DependencyService.Get<IDBFilePath>().GetDBFilePath(GlobalConstants.DbName),
                                                    SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache, true);

            // Not awaited: the constructor goes on building pages while tables are created, and
            // any failure is only logged inside CreateTablesAsync.
            CreateTablesAsync();

            // The culture is set before LoaderMsg is read so that the loading message comes from
            // the English resources.
            Translations.Translations.Culture = new CultureInfo(GlobalConstants.DefaultEnglishcode);

            GlobalConstants.LoadingMessage = Translations.Translations.LoaderMsg;

            // A mode other than these three leaves the Swagger base path as it was.
            switch (GlobalConstants.Mode)
            {
                case ReleaseMode.Development:
                    IO.Swagger.Client.Configuration.Default.BasePath = GlobalConstants.DevelopmentURL;
                    break;
                case ReleaseMode.Production:
                    IO.Swagger.Client.Configuration.Default.BasePath = GlobalConstants.ProductionURL;
                    break;
                case ReleaseMode.PreProduction:
                    IO.Swagger.Client.Configuration.Default.BasePath = GlobalConstants.PreProductionURL;
                    break;

            }
            try
            {
                // Lets the API client call HandleTokenExpiry when it reports an expired token.
                IO.Swagger.Client.Configuration.Default.ApiClient.SetTokenHandler(HandleTokenExpiry);
                if (Current.Properties.ContainsKey("accessToken"))
                {
                    string accessToken = Current.Properties["accessToken"] as string;
                    // Any existing entry is removed first so exactly one Authorization header
                    // remains after Add.
                    if (IO.Swagger.Client.Configuration.Default.DefaultHeader.ContainsKey("Authorization"))
                    {
                        IO.Swagger.Client.Configuration.Default.DefaultHeader.Remove("Authorization");
                    }
                    IO.Swagger.Client.Configuration.Default.DefaultHeader.Add("Authorization", "Bearer " + accessToken);

                    // A stored token counts as a signed-in session and opens the tabs; without one
                    // the login page is shown.
                    MainPage = new NavigationPage(new TabsView());
                }
                else
                {
                    MainPage = new NavigationPage(new LoginMailView());
                }

            }
            catch (Exception ex)
            {
                ErrorHelper.Write(ex);
            }
        }
        public void HandleTokenExpiry()
        {
            // Skipped when the root page is already LoginMailView, so repeated expiry callbacks
            // don't clear state or rebuild the login page again.
            if (!(MainPage is NavigationPage navPage) || !(navPage.RootPage is LoginMailView))
            {
                if (IO.Swagger.Client.Configuration.Default.DefaultHeader.ContainsKey("Authorization"))
                {
                    IO.Swagger.Client.Configuration.Default.DefaultHeader.Remove("Authorization");
                }
                Current.Properties.Clear();
                // Clearing removes the stored accessToken, so the next start opens the login page;
                // the save is not awaited.
                Current.SavePropertiesAsync();
                // The page swap is marshalled to the UI thread because the handler may run on the
                // API client's thread.
                Device.BeginInvokeOnMainThread(() => { MainPage = new NavigationPage(new LoginMailView()); });
            }
        }
        private async void CreateTablesAsync()
        {
            try
            {
                // The lock serialises overlapping runs of this method, and ConfigureAwait(false)
                // keeps the awaits off the UI thread.
                using (await Mutex.LockAsync().ConfigureAwait(false))
                {
                    // sqlite-net creates each table only if it is missing and adds new model
                    // columns to existing ones, so this runs safely on every start.
                    await _connection.CreateTableAsync<Perspective>().ConfigureAwait(false);
                    await _connection.CreateTableAsync<CustomerDataResponse>().ConfigureAwait(false);
                    await _connection.CreateTableAsync<AlertData>().ConfigureAwait(false);
                    await _connection.CreateTableAsync<Instance>().ConfigureAwait(false);
                    await _connection.CreateTableAsync<Rule>().ConfigureAwait(false);
                    await _connection.CreateTableAsync<Customer>().ConfigureAwait(false);
                    await _connection.CreateTableAsync<InstanceDataResponse>().ConfigureAwait(false);
                    await _connection.CreateTableAsync<PerspectiveFilter>().ConfigureAwait(false);
                    await _connection.CreateTableAsync<Instances>().ConfigureAwait(false);
                    await _connection.CreateTableAsync<UserList>().ConfigureAwait(false);
                    await _connection.CreateTableAsync<NotificationList>().ConfigureAwait(false);
                    await _connection.CreateTableAsync<PerspectiveOffline>().ConfigureAwait(false);
                    await _connection.CreateTableAsync<Priority>().ConfigureAwait(false);
                    await _connection.CreateTableAsync<AlertComment>().ConfigureAwait(false);
                    await _connection.CreateTableAsync<TokenModel>().ConfigureAwait(false);
                    await _connection.CreateTableAsync<User>().ConfigureAwait(false);
                }

            }
            catch (Exception ex)
            {
                ErrorHelper.Write(ex);
            }
        }

        /// <summary>
        /// Starts App Center analytics and crash reporting, with one key per platform in the app
        /// secret string.
        /// </summary>
        protected override void OnStart()
        {
            AppCenter.Start("android=APPCENTER_ANDROID_SECRET;" + "ios=APPCENTER_IOS_SECRET",
                  typeof(Analytics), typeof(Crashes));
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        private void InitializeAutoMapper()
        {
        }
    }
}
