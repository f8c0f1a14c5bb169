/*
 * Email login page that chains keyboard completion: finishing the email field focuses the password
 * field, and finishing the password runs the view model's submit command. Handlers are attached on
 * appearing and detached on disappearing, so repeated appearances never double them. Appearing
 * also sets a shared flag that makes the back button ask before closing the app.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.DependencyServices;
using Mirelor.Mobile.ViewModels;
using Mirelor.Mobile.Translations;

namespace Mirelor.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginMailView : BaseView
    {
        #region Fields

        LoginMailViewModel vm;

        #endregion

        #region Constructor
        public LoginMailView()
        {
            try
            {
                InitializeComponent();

                // The binding context set by the XAML supplies the view model; the "as" cast gives
                // null instead of throwing if its type differs.
                vm = BindingContext as LoginMailViewModel;
                SetBaseViewModel(vm);

                DependencyService.Get<IStatusBar>().SetStatusBarColor((Color)Application.Current.Resources["GrayColor"]);
            }
            catch(Exception ex)
            {
                // Setup failures are logged, not rethrown, so the page still constructs.
                ErrorHelper.Write(ex);
            }
        }
        #endregion


        private void Email_Completed(object sender, System.EventArgs e)
        {
            Password.Focus();
        }
        private void Password_Completed(object sender, System.EventArgs e)
        {
            vm.SubmitCommand.Execute(null);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            GlobalConstants.IsFromMainPage = true;
            Email.Completed += Email_Completed;
            Password.Completed += Password_Completed;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Email.Completed -= Email_Completed;
            Password.Completed -= Password_Completed;
        }

        protected override bool OnBackButtonPressed()
        {
            if (GlobalConstants.IsFromMainPage)
            {
                // Returning true consumes the back press at once while the alert runs
                // asynchronously; the app closes only if the user confirms.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await DisplayAlert(Translations.Translations.MirelorLbl, Translations.Translations.exitLbl, Translations.Translations.YesLbl, Translations.Translations.NoLbl))
                    {
                        DependencyService.Get<IAndroidServices>().CloseApp();
                    }
                });
                return true;
            }
            return false;
        }
    }
}
