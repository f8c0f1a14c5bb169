/*
 * Code-behind for the login page: it loads the compiled XAML layout, then tints the status bar
 * gray.
 */
using Mirelor.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mirelor.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginView : BaseView
    {
        public LoginView()
        {
            InitializeComponent();
            // The status bar call goes through a per-platform service, and application resources
            // must hold "GrayColor" as a Color.
            DependencyService.Get<DependencyServices.IStatusBar>().SetStatusBarColor((Color)Application.Current.Resources["GrayColor"]);
        }
    }
}
