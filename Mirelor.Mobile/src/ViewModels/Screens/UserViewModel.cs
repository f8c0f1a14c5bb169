/*
 * Backs the user screen. It offers two options, change password and clear cache, reflects the
 * stored notify-me setting, logs out and saves changes to that setting. Choosing an item in the
 * options list sets SelectedOption, whose setter dispatches the action by matching the option's
 * translated display name. The stored user is loaded by the id kept in the application properties.
 * That user object is later updated and saved when notify-me changes succeed on the server.
 */
using Acr.UserDialogs;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Models;
using Mirelor.Mobile.Services;
using Mirelor.Mobile.Services.Database;
using Mirelor.Mobile.Translations;
using Mirelor.Mobile.Views;
using Mirelor.Mobile.Views.Screens;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Mirelor.Mobile.ViewModels.Screens
{
    public class UserViewModel: BaseViewModel
    {
        private readonly IPushNotificationTokenService _pushNotificationTokenService;
        private readonly IAuthenticationService _authenticationService;
        private readonly IDbService<User> _userDbService;
        private readonly IDbService<TokenModel> _tokenDbService;

        public UserViewModel(IPushNotificationTokenService pushNotificationTokenService, 
                             IAuthenticationService authenticationService, 
                             IDbService<User> userDbService,
                             IDbService<TokenModel> tokenDbService)
        {
            _pushNotificationTokenService = pushNotificationTokenService;
            _authenticationService = authenticationService;
            _userDbService = userDbService;
            _tokenDbService = tokenDbService;
            
            // The load is started but not awaited, so the constructor returns before user and
            // isNotify are set.
            InitializeUserPage().ConfigureAwait(true);

            // ItemsNavigation matches these same translated names, so the names here and there
            // must stay identical.
            UserOptionsList = new ObservableCollection<UserOptions>()
            { 
                new UserOptions()
                {
                    IsIcon = false,
                    OptionIcon = "ImgChange",
                    OptionName = Translations.Translations.changePasswordTxt 
                },
                new UserOptions()
                {
                    IsIcon = false,
                    OptionIcon = "cacheImg",
                    OptionName = Translations.Translations.CacheTxt
                }
            };
        }

        private async Task InitializeUserPage()
        {
            // Without a stored userId nothing is loaded, and user stays null.
            if (Application.Current.Properties.ContainsKey("userId"))
            {
                userId = Application.Current.Properties["userId"] as string;
                // If GetAsync finds no record, user stays null and isNotify keeps its default.
                user = await _userDbService.GetAsync(userId);
                if (user != null)
                {
                    if (user.IsNotifyMe)
                    {
                        isNotify = true;
                    }
                    else
                    {
                        isNotify = false;
                    }
                }
            }
            
        }
        

        public ObservableCollection<UserOptions> _userOptionsList = new ObservableCollection<UserOptions>();

        public ObservableCollection<UserOptions> UserOptionsList
        {
            get
            {
                return _userOptionsList;
            }
            set
            {
               _userOptionsList = value;
                RaisePropertyChanged(() => UserOptionsList);
            }
        }

        private bool _checkPopup;
        public bool CheckPopup
        {
            get
            {
                return _checkPopup;
            }
            set
            {
            
                _checkPopup = value;
                RaisePropertyChanged(() => CheckPopup);
            }

        }
        public UserOptions _selectedOption;

        public UserOptions SelectedOption
        {
            get
            {
                return _selectedOption;
            }
            set
            {
                // Choosing the option that is already selected does nothing. The selection must
                // change first, for example to null, before the same option can run again.
                if (_selectedOption != value)
                {
                    _selectedOption = value;
                    RaisePropertyChanged(() => SelectedOption);

                    // Clearing the selection to null only raises the notification and runs no
                    // action.
                    if (_selectedOption != null)
                    {
                        ItemsNavigation();
                    }
                }
            }
        }

        private async void ItemsNavigation()
        {
            // Clearing the cache shows a toast and then sets the four GlobalConstants load flags
            // to true.
            if (_selectedOption.OptionName.Equals(Translations.Translations.CacheTxt))
            {
                IsLoading = true;
                await _authenticationService.ClearCache();
                DisplayCacheToast(Translations.Translations.ClearCacheTxt);
                IsLoading = false;
                GlobalConstants.IsPerspectivesLoad = true;
                GlobalConstants.IsIssuesLoad= true;
                GlobalConstants.IsNotificationsLoad = true;
                GlobalConstants.IsAlertsClear = true;
            }
            else if (SelectedOption.OptionName.Equals(Translations.Translations.changePasswordTxt))
            {
                // The flag is set before the push so that UpdatePasswordViewModel sees it in its
                // constructor and later pops back to this screen.
                GlobalConstants.IsChangePassword = true;
                await (Application.Current.MainPage as Xamarin.Forms.NavigationPage).Navigation.PushAsync(new UpdatePasswordView());
            }
        }
        /// <summary>
        /// Shows a two-second toast at the bottom of the screen.
        /// </summary>
        private void DisplayCacheToast(string message)
        {
            var config = new ToastConfig(message);
            config.Position = ToastPosition.Bottom;
            config.Duration = TimeSpan.FromSeconds(2);
            UserDialogs.Instance.Toast(config);
        }


        public ICommand LogoutCommand => new Command(async () => await DoLogout());
        /// <summary>
        /// Delete the token from userlist when takes logout.
        /// </summary>
        /// <returns></returns>
        private async Task DoLogout()
        {
            // When offline, only an alert is shown and no confirmation is asked.
            if (CheckConnectivity.IsConnected())
            {
                // Returns true only when the user taps OK. Cancel ends the logout.
                if (await Application.Current.MainPage.DisplayAlert(Translations.Translations.MirelorLbl, Translations.Translations.LogoutConfirmMsg, Translations.Translations.OKLbl, Translations.Translations.CancelBtn))
                {
                    IsLoading = true;
                    try
                    {
                        //Delete FCM Token from server 
                        var tokenDetails = await _tokenDbService.GetAsync();
                        // Only the first stored token is deleted from the server. With no stored
                        // token, that step is skipped and logout still runs.
                        if (tokenDetails.Any())
                        {
                            await _pushNotificationTokenService.DeleteFCMToken(tokenDetails[0].Token);
                        }
                        // Logout runs after the token deletion. An exception at either step is
                        // logged and leaves the user on this screen.
                        await _authenticationService.Logout();
                        IsLoading = false;
                        // Replaces the root with a new navigation stack on the login view, which
                        // discards the previous pages.
                        Application.Current.MainPage = new NavigationPage(new LoginMailView());
                    }
                    catch (Exception e)
                    {
                        IsLoading = false;
                        ErrorHelper.Write(e);
                    }
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(Translations.Translations.MirelorLbl, Translations.Translations.NoConnectionTxt, Translations.Translations.OKLbl);
            }
        }
        /// <summary>
        /// This is a plain field, so changes to it raise no property-change notification.
        /// </summary>
        public bool isNotify;
        /// <summary>
        /// The parameter hides the field, so this method never updates the isNotify field. The
        /// stored user is changed and saved only when the server reports success.
        /// </summary>
        public async Task HandleNotifyMe(bool isNotify)
        {
            try
            {
                IsLoading = true;
                var response = await _authenticationService.NotifyMe(isNotify);
                IsLoading = false;
                if (response.isSuccess)
                {
                    user.IsNotifyMe = isNotify;
                    await _userDbService.UpdateAsync(user);
                }

            }
            catch (Exception e)
            {
                IsLoading = false;
                // Exceptions here are written to the console, unlike the other handlers, which use
                // ErrorHelper.
                Console.WriteLine(e);
            }
        }
        /// <summary>
        /// Set by InitializeUserPage from the application properties.
        /// </summary>
        private string userId;
        /// <summary>
        /// Stays null until InitializeUserPage finds a stored record. HandleNotifyMe then writes to
        /// this same object.
        /// </summary>
        private User user;
    }
}
