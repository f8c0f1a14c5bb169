using Mirelor.BLL;
using Mirelor.Models;
using Mirelor.Mobile.HelperModels;
using Mirelor.Mobile.Managers;
using Mirelor.Mobile.Services;
using Mirelor.Mobile.Services.Translator;
using Mirelor.Mobile.ViewModels.Contents;
using Mirelor.Mobile.Views.Popups;
using Mirelor.Models.Properties;
using Mirelor.Services;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Mirelor.Mobile.Views.Screens
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class IssuesView : ContentPage
	{

		public IssuesView()
		{
			// Loads the compiled markup first, so the page's layout exists before anything else
			// touches it.
			InitializeComponent ();

			// Each trace ends when its using block closes, so it times only the enclosed steps.
			using (new Performance.Trace("OnAppearing"))
			{
				using (new Performance.Trace("SetupNavigation"))
				{
					// Hides the navigation bar for this page only, while the page is being built,
					// so the bar is already off when the page is shown.
					NavigationPage.SetHasNavigationBar(this,false);
				} // using trace
			} // using trace
		} // IssuesView
	}
}
