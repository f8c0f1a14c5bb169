/*
 * Code-behind for a password-change screen. It takes its view model from the binding context set
 * in XAML, registers it with the base view and sets the status bar color. While the screen is
 * shown, finishing each password entry moves focus to the next one, and the last entry runs the
 * view model's update command. Handlers are attached on appearing and detached on disappearing, so
 * repeated visits never stack duplicates.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Mirelor.Mobile.ViewModels.Screens;
using Mirelor.Mobile.DependencyServices;
using Mirelor.Mobile.Helpers;

namespace Mirelor.Mobile.Views.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdatePasswordView : BaseView
    {
        private UpdatePasswordViewModel vm;

        public UpdatePasswordView()
        {
            InitializeComponent();
            // The `as` cast yields null unless XAML set an UpdatePasswordViewModel; the Completed
            // handlers rely on this.
            vm = BindingContext as UpdatePasswordViewModel;
            SetBaseViewModel(vm);

            //setting the status bar color
            DependencyService.Get<IStatusBar>().SetStatusBarColor((Color)Application.Current.Resources["GrayColor"]);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            OldPassword.Completed += OldPassword_Completed;
            NewPassword.Completed += NewPassword_Completed;
            ConfPassword.Completed += ConfPassword_Completed;
        }

        private void OldPassword_Completed(object sender, EventArgs e)
        {
            NewPassword.Focus();
        }

        private void NewPassword_Completed(object sender, EventArgs e)
        {
            ConfPassword.Focus();
        }

        private void ConfPassword_Completed(object sender, EventArgs e)
        {
            // The command is run without a parameter.
            vm.UpdatePasswordCommand.Execute(null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            OldPassword.Completed -= OldPassword_Completed;
            NewPassword.Completed -= NewPassword_Completed;
            ConfPassword.Completed -= ConfPassword_Completed;
        }

        protected override bool OnBackButtonPressed()
        {
            // The flags are set before base handling so they are already in place when navigation
            // proceeds.
            GlobalConstants.IsFromMainPage = true;
            GlobalConstants.IsChangePassword = false;
            return base.OnBackButtonPressed();
        }
    }
}
