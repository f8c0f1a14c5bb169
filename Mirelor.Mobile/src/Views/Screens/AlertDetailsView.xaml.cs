/*
 * Shows one alert's details. The constructor saves the alert id both locally and in
 * GlobalConstants, takes the view model that the XAML set as the binding context, and publishes a
 * static ShowLoader delegate that switches that view model's top-bar loader. Each time the page
 * appears, it loads the details online when GlobalConstants.IsNotification is set and from the
 * offline copy otherwise. Assigning needs connectivity, and back navigation sets
 * GlobalConstants.IsFromMainPage.
 */
using System;
using Mirelor.Mobile.ViewModels.Screens;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Mirelor.Mobile.Helpers;
using Xamarin.Essentials;

namespace Mirelor.Mobile.Views.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertDetailsView : BaseView
    {
        private AlertDetailsViewModel vm;
        private string _alertId;
        /// <summary>
        /// Static, so other code can toggle the loader; it points at the most recently constructed
        /// page.
        /// </summary>
        public static Action<bool> ShowLoader;
        public AlertDetailsView(string alertId)
        {
            InitializeComponent();
            _alertId = alertId;
            GlobalConstants.AlertId = alertId;
            // BindingContext exists only after InitializeComponent; a different context type
            // leaves vm null and InitLoader throwing.
            vm = BindingContext as AlertDetailsViewModel;
            SetBaseViewModel(vm);
            DependencyService.Get<DependencyServices.IStatusBar>().SetStatusBarColor((Color)Application.Current.Resources["StatusBarColor"]);
            ShowLoader = InitLoader;
        }

        private void InitLoader(bool isLoading)
        {
            vm.IsTopBarLoader = isLoading;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, including returning from AssignView, so details reload
            // each time.
            if (GlobalConstants.IsNotification)
                (BindingContext as AlertDetailsViewModel)?.GetAlertDetails(_alertId);
            else
                (BindingContext as AlertDetailsViewModel)?.GetOfflineAlertDetails(_alertId);
        }

        void Alert_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again.
            AlertDetailsList.SelectedItem = null;
        }

        async void Assign_Click(System.Object sender, System.EventArgs e)
        {
            if (CheckConnectivity.IsConnected())
                await Navigation.PushAsync(new AssignView(GlobalConstants.InstanceId));
            else
            {
                await DisplayAlert(Translations.Translations.MirelorLbl, Translations.Translations.NoConnectionTxt, Translations.Translations.OKLbl);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            GlobalConstants.IsFromMainPage = true;
            return base.OnBackButtonPressed();
        }


        void CommentText_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
        }

        void CommentText_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {

        }

        void CommentText_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
        }


    }
}
