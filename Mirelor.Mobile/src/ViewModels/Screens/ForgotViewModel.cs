/*
 * Backs the forgot-password screen. ForgotPasswordCommand checks the entered email, asks
 * IAuthenticationService to send a reset, and on success logs the user out and returns to the
 * previous page. Each failed check shows an alert and stops before any network call.
 */
namespace Mirelor.Mobile.ViewModels.Screens
{
    using Mirelor.Mobile.Helpers;
    using Mirelor.Mobile.Models;
    using Mirelor.Mobile.Services;
    using System;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class ForgotViewModel : BaseViewModel
    {
        private string _email;
        private readonly IAuthenticationService _authenticationService;
        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                RaisePropertyChanged(() => Email);
            }
        }

        public ForgotViewModel(IAuthenticationService authenticationService)
        {
            _authenticationService = authenticationService;
            GlobalConstants.IsFromMainPage = false;
        }

        public ICommand ForgotPasswordCommand
        {
            get { return new Command(async () => await GetForgotPassword()); }
        }
        private async Task GetForgotPassword()
        {
            try
            {
                ServiceResponse<ForgotAndUpdatePasswordData> serviceResponseData = new ServiceResponse<ForgotAndUpdatePasswordData>();
                // The checks run in order: empty email, then a match against
                // GlobalConstants.EmailRegex, then connectivity; only an address passing all three
                // reaches the service.
                if (string.IsNullOrEmpty(Email))
                {

                    await Application.Current.MainPage.DisplayAlert(Translations.Translations.MirelorLbl, Translations.Translations.AlertMessage_EmailID, Translations.Translations.OKLbl);
                    return;
                }
                bool isValidEmail = Regex.IsMatch(Email, GlobalConstants.EmailRegex);
                if (!isValidEmail)
                {
                    await Application.Current.MainPage.DisplayAlert(Translations.Translations.MirelorLbl, Translations.Translations.EmailVal, Translations.Translations.OKLbl);
                    return;
                }
                if (CheckConnectivity.IsConnected())
                {
                    IsLoading = true;
                    serviceResponseData = await _authenticationService.ForgotPassword(Email);
                    IsLoading = false;
                    // On success the IsChangePassword flag is cleared and Logout is awaited before
                    // the page is popped; on failure the service's errorDescription is shown in an
                    // alert and the user stays on this page.
                    if (serviceResponseData.isSuccess)
                    {
                        ShowToast.Invoke(Translations.Translations.PassChangedMsg);
                        GlobalConstants.IsChangePassword = false;
                        await _authenticationService.Logout();
                        GoBack();
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(Translations.Translations.MirelorLbl, serviceResponseData.error.errorDescription, Translations.Translations.OKLbl);
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(Translations.Translations.MirelorLbl, Translations.Translations.NoConnectionTxt, Translations.Translations.OKLbl);
                }
            }
            catch (Exception exp)
            {
                // Any exception clears the spinner and is logged; the user sees no alert for it.
                IsLoading = false;
                ErrorHelper.Write(exp);
            }
        }
        public ICommand GoBackCommand
        {
            get { return new Command(async () => await GoBack()); }
        }
        private async Task GoBack()
        {
            await Application.Current.MainPage.Navigation.PopAsync();
        }
    }
}
