/*
 * Backs a password-change form. It validates the current, new and confirmation fields, sends the
 * change through the authentication service and then leaves the screen. It shares the
 * GlobalConstants flags IsChangePassword and IsFromMainPage with other screens. UserViewModel sets
 * IsChangePassword before pushing this view, and that flag decides whether a successful update
 * pops back or replaces the main page with the tabs view. Leaving through the back command clears
 * the flag again.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Models;
using Mirelor.Mobile.Services;
using Mirelor.Mobile.Translations;
using Mirelor.Mobile.Views.Screens;
using Xamarin.Forms;

namespace Mirelor.Mobile.ViewModels.Screens
{
    public class UpdatePasswordViewModel :BaseViewModel
    {
        private string _oldPassword;
        public string OldPassword
        {
            get
            {
                return _oldPassword;
            }
            set
            {
                _oldPassword = value;
                RaisePropertyChanged(() => OldPassword);
            }
        }
        private string _newPassword;
        public string NewPassword
        {
            get
            {
                return _newPassword;
            }
            set
            {
                _newPassword = value;
                RaisePropertyChanged(() => NewPassword);
            }
        }
        private string _confirmPassword;
        public string ConfirmPassword
        {
            get
            {
                return _confirmPassword;
            }
            set
            {
                _confirmPassword = value;
                RaisePropertyChanged(() => ConfirmPassword);
            }
        }
        private bool _isChange;
        public bool IsChange
        {
            get
            {
                return _isChange;
            }
            set
            {
                _isChange = value;
                RaisePropertyChanged(() => IsChange);
            }
        }
        private readonly IAuthenticationService _authenticationService;
        
        public UpdatePasswordViewModel(IAuthenticationService authenticationService)
        {
            _authenticationService = authenticationService;
            // The constructor clears IsFromMainPage, and GoBack sets it back to true.
            GlobalConstants.IsFromMainPage = false;
            // IsChange mirrors the flag only as it stood when this view model was constructed.
            if (GlobalConstants.IsChangePassword)
            {
                IsChange = true;
            }
        }
        public ICommand UpdatePasswordCommand => new Command(async () => await UpdatePassword());

        private async Task UpdatePassword()
        {
            var res = new ServiceResponse<ForgotAndUpdatePasswordData>();
            // Validation runs first. A failing check shows a toast and nothing is sent.
            if (await IsValid())
            {
                try
                {
                   // When offline, only an alert is shown and no request is made.
                   if (CheckConnectivity.IsConnected())
                   {
                        IsLoading = true;
                        res = await _authenticationService.UpdatePassword(OldPassword, NewPassword);
                        // IsLoading is reset before the result is examined. The catch block resets
                        // it as well when the call throws.
                        IsLoading = false;

                        if (res.isSuccess)
                        {
                             ShowToast(Translations.Translations.PassUpdatedMsg);
                             DisplayHomePage();
                        }
                        else
                        {
                             // On failure the service's error description is shown and the user
                             // stays on this screen.
                             AlertToast(res.error.errorDescription);
                        }
                   }
                   else
                   {
                         await Application.Current.MainPage.DisplayAlert(Translations.Translations.MirelorLbl, Translations.Translations.NoConnectionTxt, Translations.Translations.OKLbl);
                   }

                }
                catch (Exception e)
                {
                    IsLoading = false;
                    ErrorHelper.Write(e);
                }
            }
        }


        /// <summary>
        /// The checks run in order and the first failure wins. For example, an empty current
        /// password with mismatched new values shows only the current-password prompt.
        /// </summary>
        private async Task<bool> IsValid()
        {
           
                if (string.IsNullOrEmpty(OldPassword))
                {
                    AlertToast(Mirelor.Mobile.Translations.Translations.Label_CurrentPasswordPlaceholder);
                    return false;
                }

                if (string.IsNullOrEmpty(NewPassword))
                {
                    AlertToast(Mirelor.Mobile.Translations.Translations.Label_NewPasswordPlaceholder);
                    return false;
                }

                if (string.IsNullOrEmpty(ConfirmPassword))
                {
                   AlertToast(Mirelor.Mobile.Translations.Translations.Label_ConfPasswordPlaceholder);
                   return false;
                }


                // This comparison runs before tabs and line breaks are stripped, so "abc\n" and
                // "abc" count as a mismatch here.
                if (NewPassword != ConfirmPassword)
                {
                    AlertToast(Translations.Translations.confPwdAlert);
                    return false;
                }

                // After all checks pass, tabs, line feeds and carriage returns are removed through
                // the property setters. The form then shows the stripped values, and
                // UpdatePassword sends them.
                if (!string.IsNullOrEmpty(OldPassword))
                {
                    OldPassword = System.Text.RegularExpressions.Regex.Replace(OldPassword, @"\t|\n|\r", "");
                }
                if (!string.IsNullOrEmpty(NewPassword))
                {
                    NewPassword = System.Text.RegularExpressions.Regex.Replace(NewPassword, @"\t|\n|\r", "");
                }
                if (!string.IsNullOrEmpty(ConfirmPassword))
                {
                    ConfirmPassword = System.Text.RegularExpressions.Regex.Replace(ConfirmPassword, @"\t|\n|\r", "");
                }
                

            return true;
        }
       


        /// <summary>
        /// Chooses how to leave the screen after a successful update.
        /// </summary>
        public async void DisplayHomePage()
        {
            // When the screen was pushed from the user options, the flag is cleared and the page
            // pops back to that screen. The cast relies on the main page being a NavigationPage.
            if (GlobalConstants.IsChangePassword)
            {
                GlobalConstants.IsChangePassword = false;
                IsChange = false;
                await (Application.Current.MainPage as NavigationPage).Navigation.PopAsync();
            }
            else
            { 
                // Otherwise the root is replaced with the tabs view in a new navigation stack,
                // which discards the previous pages.
                Application.Current.MainPage = new NavigationPage(new TabsView());
            }
        }
       

        public ICommand GoBackCommand => new Command(async () => await GoBack());

        private async Task GoBack()
        {
            // Sets IsFromMainPage and clears the change-password flag before popping, so the next
            // construction of this screen starts without the change flag.
            GlobalConstants.IsFromMainPage = true;
            GlobalConstants.IsChangePassword = false;
            await Application.Current.MainPage.Navigation.PopAsync();
        }
    }
}
