/*
 * Code-behind for a notifications screen that keeps the page's view model, refreshes it when its
 * tab appears, and gives each list cell a delete context action whenever that cell's binding
 * context changes. Deletion goes to the view model only when connectivity is reported; otherwise
 * an alert is shown.
 */
using System;
using Mirelor.Mobile.CustomControls;
using Mirelor.Mobile.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mirelor.Mobile.Views.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationView : ContentPage
    {
        ViewModels.Screens.NotificationViewModel vm;
        public NotificationView()
        {
            InitializeComponent();
            // Runs after InitializeComponent so any context set in XAML is already present; vm
            // stays null if the context is not a NotificationViewModel.
            vm = BindingContext as ViewModels.Screens.NotificationViewModel;
        }
        public void TabAppearing()
        {
            vm.GetData();
            // Clearing the selection lets the same row be selected again later.
            NotificationList.SelectedItem = null;
        }

        void Notifications_BindingContextChanged(object sender, EventArgs e)
        {
            base.OnBindingContextChanged();

            if (BindingContext == null)
                return;

            try
            {
                var viewCell = (ViewCell)sender;
                Models.NotificationList notification = viewCell.BindingContext as Models.NotificationList;
                // Clearing first keeps a reused cell from collecting another delete item on every
                // context change.
                viewCell.ContextActions.Clear();

                if (notification != null)
                {
                    // Delete action
                    var deleteAction = new MenuItem { Text = Translations.Translations.DeleteLbl, IsDestructive = true };
                    viewCell.ContextActions.Add(deleteAction);
                    // Binding "." makes the parameter the cell's own notification, which the click
                    // handler casts back.
                    deleteAction.SetBinding(MenuItem.CommandParameterProperty, new Binding(".", BindingMode.Default, null, null, null));
                    deleteAction.Clicked += async (s, args) =>
                    {
                        if (Helpers.CheckConnectivity.IsConnected())
                        {
                            var notificationToDelete = (Models.NotificationList)((MenuItem)s).CommandParameter;
                            vm.DeleteNotification(notificationToDelete);
                        }
                        else
                            await Application.Current.MainPage.DisplayAlert(Translations.Translations.MirelorLbl, Translations.Translations.NoConnectionTxt, Translations.Translations.OKLbl);
                    };


                }

            }
            catch (Exception ex)
            {

                ErrorHelper.Write(ex);
            }
        }

    }
}
