/*
 * Passes this screen's binding context to the base view as its view model, tints the status bar
 * gray, and sets a global flag on back press.
 */
using Mirelor.Mobile.DependencyServices;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.ViewModels.Screens;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mirelor.Mobile.Views.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotView : BaseView
    {
        public ForgotView()
        {
            InitializeComponent();
            // The as cast yields null instead of throwing when the binding context is not a
            // ForgotViewModel.
            ForgotViewModel vm = BindingContext as ForgotViewModel;
            SetBaseViewModel(vm);
            DependencyService.Get<IStatusBar>().SetStatusBarColor((Color)Application.Current.Resources["GrayColor"]);
        }
        protected override bool OnBackButtonPressed()
        {
            // The flag is set before the default back handling, whose result is returned
            // unchanged.
            GlobalConstants.IsFromMainPage = true;
            return base.OnBackButtonPressed();
        }
    }
}
