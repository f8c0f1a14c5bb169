/*
 * Page for the user tab: when the tab appears it reruns its appearing logic, sets the status bar
 * color and clears the list selection, which each tap also clears.
 */
using Mirelor.Mobile.DependencyServices;
using Mirelor.Mobile.ViewModels.Screens;
using Xamarin.Forms;

namespace Mirelor.Mobile.Views.Screens
{
    public partial class UserView : ContentPage
    {
        private UserViewModel vm;

        public UserView ()
		{
			InitializeComponent ();
            // The as cast leaves vm null if the XAML binding context is another type.
            vm = BindingContext as UserViewModel;
		}

        public void TabAppearing()
        {
            OnAppearing();

            // Throws if the StatusBarColor resource is missing or is not a Color.
            DependencyService.Get<IStatusBar>().SetStatusBarColor((Color)Application.Current.Resources["StatusBarColor"]);
            OptionsList.SelectedItem = null;
        }

        void OptionsList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection removes the highlight so the same row can be tapped again.
            OptionsList.SelectedItem = null;
        }
    }
}
