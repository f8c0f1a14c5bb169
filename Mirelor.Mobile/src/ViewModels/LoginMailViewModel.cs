/*
 * Signs a user in either by email and password or by a Microsoft account through MSAL, then sets
 * up the session. Both paths call the authentication service. On success they compare the returned
 * user id with the one kept in Application.Current.Properties, and a different user causes local
 * SQLite data and all properties to be cleared before the new user is stored. Each path then saves
 * the access token, copies it into the Swagger client's Authorization header and global constants,
 * raises the load flags and calls DisplayHomePage. Errors are shown through BaseViewModel's dialog
 * delegates, and a missing connection through a plain page alert.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Mirelor.Mobile.Models;
using Mirelor.Mobile.Services;
using Mirelor.Mobile.Services.Database;
using Mirelor.Mobile.Helpers;
using Xamarin.Forms;
using Mirelor.Mobile.Views.Screens;
using IO.Swagger.Model;
using System.Text.RegularExpressions;
using Microsoft.Identity.Client;
using Mirelor.Mobile.Translations;

namespace Mirelor.Mobile.ViewModels
{
    public class LoginMailViewModel : BaseViewModel
    {
        readonly IPushNotificationTokenService pushNotificationTokenService;
        private readonly IAuthenticationService _authenticationService;
        IDbService<User> _userDbService;

        private string _email;
        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                // RaisePropertyChanged reads the name from the lambda, so when IsValid writes
                // Email back, the bound entry is updated too.
                RaisePropertyChanged(() => Email);
            }
        }

        private string _password;
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        public LoginMailViewModel(
            IAuthenticationService authenticationService,
            IDbService<User> userDbService,
              IPushNotificationTokenService pushNotificationTokenService
            )
        {
            this.pushNotificationTokenService = pushNotificationTokenService;
            _authenticationService = authenticationService;
            _userDbService = userDbService;
        }

        /// <summary>
        /// This is expression-bodied, so each read of the property builds a new Command around
        /// DoLogin.
        /// </summary>
        public ICommand SubmitCommand => new Command(async () => { await DoLogin(); });

        public ICommand MSLoginCommand => new Command(async () => { await DoMSLogin(); });
        /// <summary>
        /// Removes every cached MSAL account first, so each Microsoft sign-in starts without a
        /// remembered account. After the loop, accounts is empty and firstAccount is null, so the
        /// silent call is made with no account; when it raises MsalUiRequiredException, the
        /// interactive prompt follows. A token from either call is exchanged for the Microsoft user
        /// profile, which SSOLogin then sends to the backend.
        /// </summary>
        private async Task DoMSLogin()
        {
            AuthenticationResult authResult = null;
            var accounts = await App.PCA.GetAccountsAsync();
            // The account list is read and cleared before this check, so that work runs even
            // offline.
            if (CheckConnectivity.IsConnected())
            {
                try
                {
                    try
                    {
                        while (accounts.Any())
                        {
                            await App.PCA.RemoveAsync(accounts.FirstOrDefault());
                            accounts = await App.PCA.GetAccountsAsync();
                        }
                        var firstAccount = accounts.FirstOrDefault();

                        authResult = await App.PCA.AcquireTokenSilent(App.Scopes, firstAccount)
                            .ExecuteAsync();
                    }
                    catch (MsalUiRequiredException ex)
                    {
                        // A MsalUiRequiredException happened on AcquireTokenSilent. This indicates you need to call AcquireTokenInteractive to acquire a token
                        try
                        {
                            authResult = await App.PCA.AcquireTokenInteractive(App.Scopes)
                            .WithParentActivityOrWindow(App.ParentWindow)
                            .ExecuteAsync();

                        }
                        catch (Exception ex2)
                        {
                            // A failed prompt leaves authResult null, so nothing more happens
                            // after this alert.
                            await ShowAlertDialog(Translations.Translations.MirelorLbl, ex2.Message, "Dismiss");
                        }


                    }
                    if (authResult != null)
                    {
                        // The loader covers only the profile request, and SSOLogin turns it on
                        // again for the backend call.
                        IsLoading = true;
                        var userDataResponse = await _authenticationService.RefreshMSUserDataAsync(authResult.AccessToken);
                        IsLoading = false;
                        await SSOLogin(userDataResponse);
                    }
                }
                catch (Exception ex)
                {
                    // Resets the loader in case the profile request or SSOLogin threw while it was
                    // showing. MSAL exceptions other than MsalUiRequiredException are not caught
                    // by the inner handler, so they also land here.
                    IsLoading = false;
                    ErrorHelper.Write(ex);
                    // As with a failed prompt, the user is told the sign-in did not go through.
                    await ShowAlertDialog(Translations.Translations.MirelorLbl, ex.Message, "Dismiss");
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(Translations.Translations.MirelorLbl, Translations.Translations.NoConnectionTxt, Translations.Translations.OKLbl);
            }
        }

        /// <summary>
        /// Sends the Microsoft profile to the backend's SSO login. On success it sets up the
        /// session the same way DoLogin does, except that the temporary-password page is never
        /// chosen.
        /// </summary>
        private async Task SSOLogin(MSUserModel content)
        {
            if (CheckConnectivity.IsConnected())
            {
                IsLoading = true;
                // Only the display name, given name, surname, id and user principal name come from
                // the profile; the other constructor positions are passed as null.
                var msLoginDetails = new SSOLoginParams(null, content.DisplayName, content.GivenName, null, null, null,
                    content.Surname, null, content.Id, content.UserPrincipalName);
                var response = await _authenticationService.SSOLoginAuth(msLoginDetails);
                if (response.isSuccess)
                {
                    if (Application.Current.Properties.ContainsKey("userId"))
                    {
                        // If this is the same user as last time, nothing is cleared and
                        // StoreUserData is skipped, so the stored user row is left as it is. If it
                        // is a different user, SQLite data and every stored property, including
                        // any old token, are removed first, which also lets StoreUserData add the
                        // userId key again.
                        if (Application.Current.Properties["userId"] as string != response.data.User.UID_User)
                        {
                            await _authenticationService.ClearSqLiteData();
                            Application.Current.Properties.Clear();
                            await StoreUserData(response);
                        }

                    }
                    else
                    {
                        await StoreUserData(response);

                    }
                    // The token is written to properties and saved, then read back from the same
                    // key to build the Bearer header below.
                    Application.Current.Properties["accessToken"] = response.data.Token;
                    await Application.Current.SavePropertiesAsync();
                    GlobalConstants.UserAccessToken = response.data.Token;
                    GlobalConstants.UserId = response.data.User.UID_User;
                    var userToken = Application.Current.Properties["accessToken"] as string;
                    // DefaultHeader is shared by all generated API clients.
                    IO.Swagger.Client.Configuration.Default.DefaultHeader["Authorization"] = "Bearer " + userToken;

                    // These flags are raised on every successful sign-in, in both the SSO path and
                    // the email path.
                    GlobalConstants.IsPerspectivesLoad = true;
                    GlobalConstants.IsIssuesLoad = true;
                    GlobalConstants.IsNotificationsLoad = true;

                    IsLoading = false;
                    // Passing false always replaces the main page with the tabs view.
                    DisplayHomePage(false);
                }
                else
                {
                    IsLoading = false;
                    await DisplayAlertDialog(Translations.Translations.MirelorLbl, response.error.errorDescription, Translations.Translations.OKLbl);
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(Translations.Translations.MirelorLbl, Translations.Translations.NoConnectionTxt, Translations.Translations.OKLbl);
            }
        }


        /// <summary>
        /// Validates the input, then calls Login with Email and Password. Any exception after
        /// validation only resets the loader and is logged, with no alert to the user.
        /// </summary>
        public async Task DoLogin()
        {
            ServiceResponse<UserData> res = new ServiceResponse<UserData>();

            if (await IsValid())
            {
                try
                {

                    if (CheckConnectivity.IsConnected())
                    {
                        IsLoading = true;
                        //make service call
                        res = await _authenticationService.Login(Email, Password);
                        // The loader is hidden right after the call, before any dialog or
                        // navigation.
                        IsLoading = false;
                        if (res.isSuccess == true)
                        {
                            if (Application.Current.Properties.ContainsKey("userId"))
                            {
                                // Follows the same user-switch rule as SSOLogin: a changed userId
                                // clears SQLite data and properties before storing, and an
                                // unchanged one stores nothing.
                                if (Application.Current.Properties["userId"] as string != res.data.User.UID_User)
                                {
                                    await _authenticationService.ClearSqLiteData();
                                    Application.Current.Properties.Clear();
                                    await StoreUserData(res);
                                }
                            }
                            else
                            {
                                await StoreUserData(res);
                            }
                            Application.Current.Properties["accessToken"] = res.data.Token;
                            await Application.Current.SavePropertiesAsync();
                            GlobalConstants.UserAccessToken = res.data.Token;
                            GlobalConstants.UserId = res.data.User.UID_User;
                            var userToken = Application.Current.Properties["accessToken"] as string;
                            IO.Swagger.Client.Configuration.Default.DefaultHeader["Authorization"] = "Bearer " + userToken;

                            GlobalConstants.IsPerspectivesLoad = true;
                            GlobalConstants.IsIssuesLoad = true;
                            GlobalConstants.IsNotificationsLoad = true;

                            // A temporary password sends the user to UpdatePasswordView instead of
                            // the tabs view.
                            DisplayHomePage(res.data.User.IsTempPassword);

                        }
                        else
                        {
                            //display error
                            await DisplayAlertDialog(Translations.Translations.Label_Error, res.error.errorDescription, Translations.Translations.OKLbl);
                        }

                    }
                    else
                    {
                        // IsLoading was never set to true on this branch, but setting it to false
                        // still calls Hide.
                        IsLoading = false;
                        await Application.Current.MainPage.DisplayAlert(Translations.Translations.MirelorLbl, Translations.Translations.NoConnectionTxt, Translations.Translations.OKLbl);
                    }

                }
                catch (Exception ex)
                {
                    IsLoading = false;
                    ErrorHelper.Write(ex);
                }
            }
        }
        /// <summary>
        /// Callers reach this only when the userId key is absent or Properties was just cleared,
        /// since Add throws on a key that already exists. The id is saved before the database work,
        /// and DeleteAllAsync runs before the lookup that picks update or insert.
        /// </summary>
        private async Task StoreUserData(ServiceResponse<UserData> userData)
        {
            Application.Current.Properties.Add("userId", userData.data.User.UID_User);
            await Application.Current.SavePropertiesAsync();
            await _userDbService.DeleteAllAsync();
            if (await _userDbService.GetAsync(userData.data.User.UID_User) != null)
            {
                await _userDbService.UpdateAsync(userData.data.User);
            }
            else
            {
                await _userDbService.InsertAsync(userData.data.User);
            }
        }

        private async Task<bool> IsValid()
        {
            // Tabs and line breaks are removed from the email before the checks, so a pasted value
            // that contains them is judged without them.
            if (!string.IsNullOrEmpty(Email))
            {
                Email = Regex.Replace(Email, "\\t|\\n|\\r", "");
            }

            if (string.IsNullOrEmpty(Email) && string.IsNullOrEmpty(Password))
            {
                await DisplayAlertDialog(Translations.Translations.Label_Error, Translations.Translations.AlertMessage_IDandPassword, Translations.Translations.Label_OK);
                return false;
            }

            if (string.IsNullOrEmpty(Email))
            {
                await DisplayAlertDialog(Translations.Translations.Label_Error, Translations.Translations.AlertMessage_EmailID, Translations.Translations.Label_OK);
                return false;
            }
            else if (!Regex.IsMatch(Email, GlobalConstants.EmailRegex))
            {
                await DisplayAlertDialog(Translations.Translations.Label_Error, Translations.Translations.EmailVal, Translations.Translations.Label_OK);
                return false;
            }

            if (string.IsNullOrEmpty(Password))
            {
                await DisplayAlertDialog(Translations.Translations.Label_Error, Translations.Translations.AlertMessage_Password, Translations.Translations.Label_OK);
                return false;
            }

            // Tabs and line breaks in the password are removed after the checks.
            if (!string.IsNullOrEmpty(Password))
            {
                Password = Regex.Replace(Password, "\\t|\\n|\\r", "");
            }

            return true;
        }



        /// <summary>
        /// True pushes UpdatePasswordView onto the current main page's navigation, so the login
        /// page stays below it. False sets a new NavigationPage with TabsView as the main page,
        /// dropping the login stack.
        /// </summary>
        public async void DisplayHomePage(bool IsTemp)
        {
            if (!IsTemp)
            {
                Application.Current.MainPage = new NavigationPage(new TabsView());
            }
            else
            {
                await Application.Current.MainPage.Navigation.PushAsync(new UpdatePasswordView());

            }
        }

        public ICommand ForgotPasswordCommand => new Command(async () => { await GetForgotPassword(); });

        /// <summary>
        /// Pushes ForgotView onto the main page's navigation. A failure is only logged, and the
        /// loader is hidden in case it was showing.
        /// </summary>
        private async Task GetForgotPassword()
        {
            try
            {
                await Application.Current.MainPage.Navigation.PushAsync(new ForgotView());

            }
            catch (Exception ep)
            {
                IsLoading = false;
                ErrorHelper.Write(ep);
            }
        }




    }
}
