/*
 * Gives view models one shared way to show dialogs, toasts and a progress loader. Alert, confirm
 * and toast-message dialogs go through public delegate fields that other code assigns, and the
 * Display methods only forward to them. Plain toasts and the loader are shown directly, through
 * Acr.UserDialogs and an IProgressLoader resolved from DependencyService.
 */
using System;
using System.Threading.Tasks;
using Mirelor.Mobile.DependencyServices;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace Mirelor.Mobile.ViewModels
{
    public class BaseViewModel : ExtendedBindableObject
    {
        /// <summary>
        /// This starts unassigned until other code sets it, and DisplayAlertDialog and subclasses
        /// call through it.
        /// </summary>
        public Func<string, string, string, Task<bool>> ShowAlertDialog;
        public Func<string, string, string, string, Task<bool>> ShowConfirmDialog;
        public Func<string, Task<bool>> ShowToastMessage;
        public Action<string> ShowToast;

        public BaseViewModel()
        {
            // Only ShowToast gets a default here, so it works without any setup.
            ShowToast = DisplayToast;
        }

        private void DisplayToast(string message)
        {
            var config = new ToastConfig(message);
            config.Position = ToastPosition.Bottom;
            config.Duration = TimeSpan.FromSeconds(2);
            UserDialogs.Instance.Toast(config);
        }

        /// <summary>
        /// Uses the same bottom position and 2-second length as DisplayToast, but with red text on
        /// a black background.
        /// </summary>
        public void AlertToast(string message)
        {
            var config = new ToastConfig(message);
            config.Position = ToastPosition.Bottom;
            config.Duration = TimeSpan.FromSeconds(2);
            config.SetMessageTextColor(System.Drawing.Color.Red);
            config.SetBackgroundColor(System.Drawing.Color.Black);
            UserDialogs.Instance.Toast(config);
        }

        private bool isLoading;
        public bool IsLoading
        {
            get { return isLoading; }
            // No change notification is raised here. The setter only shows or hides the loader,
            // and each set resolves IProgressLoader again, so setting true twice calls Show twice.
            set
            {
                isLoading = value;
                if (isLoading)
                {
                    DependencyService.Get<IProgressLoader>().Show("");
                }
                else
                {
                    DependencyService.Get<IProgressLoader>().Hide();
                }
            }
        }

        protected NavigationPage CurrentViewPage
        {
            // The as-cast gives null when MainPage is not a NavigationPage.
            get { return Application.Current.MainPage as NavigationPage; }
        }

        public async Task<bool> DisplayAlertDialog(string title, string message, string cancel)
        {
            return await ShowAlertDialog?.Invoke(title, message, cancel);
        }

        public async Task<bool> DisplayConfirmDialog(string title, string message, string accept, string cancel)
        {
            return await ShowConfirmDialog?.Invoke(title, message, accept, cancel);
        }

        public Task<bool> DisplayToastMessage(string message)
        {
            // Returns null rather than a task when ShowToastMessage is unassigned.
            return ShowToastMessage?.Invoke(message);
        }
    }
}
