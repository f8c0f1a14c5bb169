using Mirelor.Mobile.ViewModels;
using Xamarin.Forms;

namespace Mirelor.Mobile.Views.Screens
{
    public partial class TabsView : BaseView
    {
        /// <summary>
        /// Layout and bindings live in the XAML; the view model is auto-wired there.
        /// </summary>
        public TabsView()
        {
            // Must run first so the named XAML elements exist before any use.
            InitializeComponent();
        }
    }
}
