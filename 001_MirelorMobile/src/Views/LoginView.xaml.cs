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
            var statusBar = DependencyService.Get<DependencyServices.IStatusBar>();
            // Uses the same GrayColor resource as the page background so the status bar matches
            // it.
            statusBar.SetStatusBarColor((Color)Application.Current.Resources["GrayColor"]);
        }
    }
}
