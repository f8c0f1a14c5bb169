/*
 * Connects a view model's alert, confirm and toast callbacks to this page's dialogs, and turns
 * JSON push notification payloads into navigation to an alert details page. A derived page must
 * call SetBaseViewModel before its view model can show any UI through these callbacks. Both
 * notification entry points deserialize into NotificationMessage and share HandleNavigation. The
 * iOS path asks the user first and records the answer in GlobalConstants.IsNotification.
 */
using Acr.UserDialogs;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Translations;
using Mirelor.Mobile.ViewModels;
using Mirelor.Mobile.Views.Screens;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Xamarin.Forms.Xaml;

namespace Mirelor.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BaseView : ContentPage
    {
        #region Private properties
        private BaseViewModel _viewModel;
        #endregion

        #region Constructor
        public BaseView()
        {
            InitializeComponent();
            // The page frame comes from MirelorTemplate, so the navigation bar is hidden and iOS
            // content is kept inside the safe area.
            NavigationPage.SetHasNavigationBar(this, false);
            this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Assigns all three delegates in one place, so each view model bound here can raise
        /// dialogs without referencing the page.
        /// </summary>
        protected void SetBaseViewModel(BaseViewModel viewModel)
        {
            _viewModel = viewModel;
            _viewModel.ShowAlertDialog = DisplayAlertDialog;
            _viewModel.ShowConfirmDialog = DisplayConfirmDialog;
            _viewModel.ShowToastMessage = DisplayToastMessage;
        }

        /// <summary>
        /// Adapts the one-button DisplayAlert to the Task&lt;bool&gt; delegate shape and returns
        /// true once the alert is dismissed.
        /// </summary>
        private async Task<bool> DisplayAlertDialog(string title, string message, string cancel)
        {
            await DisplayAlert(title, message, cancel);
            return true;
        }

        public async Task<bool> DisplayConfirmDialog(string title, string message, string accept, string cancel)
        {
            return await DisplayAlert(title, message, accept, cancel);
        }

        /// <summary>
        /// Nothing is awaited: the toast shows at the bottom for two seconds, and the task
        /// completes with true straight away.
        /// </summary>
        public async Task<bool> DisplayToastMessage(string message)
        {
            ToastConfig toastConfig = new ToastConfig(message);
            toastConfig.Position = ToastPosition.Bottom;
            toastConfig.Duration = TimeSpan.FromSeconds(2);
            UserDialogs.Instance.Toast(toastConfig);
            return true;
        }

        public async void ShowNotificationMessageiOS(string serializedData)
        {
            NotificationMessage notificationMessage = JsonConvert.DeserializeObject<NotificationMessage>(serializedData);
            var answer = await DisplayAlert(notificationMessage.Title, notificationMessage.Message, Translations.Translations.Label_Open, Translations.Translations.CancelBtn);
            // Accepting sets IsNotification to true before navigating; cancelling resets it to
            // false, so the flag reflects the latest answer.
            if (answer)
            {
                GlobalConstants.IsNotification = true;
                await HandleNavigation(notificationMessage);               
            }
            else
            {
                GlobalConstants.IsNotification = false;
            }
        }

        public async void SetPushNotificationData(string serializedData)
        {
            // A null or empty payload is skipped, and unlike the iOS path, no prompt is shown
            // before navigating.
            if(!string.IsNullOrEmpty(serializedData))
            {
                NotificationMessage notificationMessage = JsonConvert.DeserializeObject<NotificationMessage>(serializedData);
                await HandleNavigation(notificationMessage);
            }
        }

        private async Task HandleNavigation(NotificationMessage notificationMessage)
        {
            // A message without an AlertID causes no navigation and leaves GlobalConstants.AlertId
            // unchanged.
            if(notificationMessage != null &&
                !string.IsNullOrEmpty(notificationMessage.AlertID))
            {
                GlobalConstants.AlertId = notificationMessage.AlertID;
                // If MainPage is not a NavigationPage, the alert id is still stored but no page is
                // pushed.
                var mainPage = Application.Current.MainPage as NavigationPage;
                if (mainPage != null)
                {
                    await mainPage.Navigation.PushAsync(new AlertDetailsView(notificationMessage.AlertID));
                }
            }
        }
        #endregion
    }
}
