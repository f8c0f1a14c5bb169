/*
 * Registers a page renderer for LoginMailView. On each element change it stores the new page in a
 * field, and otherwise it renders the page as the base PageRenderer does.
 */
using Android.Content;
using Android.Views;
using Mirelor.Mobile.Android2.CustomControls;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Mirelor.Mobile.Views.LoginMailView), typeof(LoginPageRenderer))]
namespace Mirelor.Mobile.Android2.CustomControls
{
    public class LoginPageRenderer : PageRenderer
    {
        Mirelor.Mobile.Views.LoginMailView page;
        public LoginPageRenderer(Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);
            // The as cast leaves page null when the element is removed or is not a LoginMailView.
            page = e.NewElement as Mirelor.Mobile.Views.LoginMailView;


        }
    }
}
