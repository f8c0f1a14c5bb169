/*
 * Code-behind for a Xamarin.Forms page listing customer perspectives. The page takes its view
 * model from the binding context set up by InitializeComponent and hands the same context to the
 * list view. TabAppearing triggers loading through the view model. A per-cell handler gives each
 * perspective row edit and delete context actions, and both actions first check connectivity.
 */
using System;
using Mirelor.Mobile.Converters;
using Mirelor.Mobile.CustomControls;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Models;
using Mirelor.Mobile.Translations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mirelor.Mobile.Views.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerPerspectiveView : ContentPage
    {
        readonly ViewModels.Screens.CustomerPerspectiveViewModel vm;
        public CustomerPerspectiveView()
        {
            InitializeComponent();
            // Because of the "as" cast, vm stays null unless the XAML sets a
            // CustomerPerspectiveViewModel as BindingContext, and TabAppearing would then fail
            // when it dereferences vm.
            vm = (BindingContext as ViewModels.Screens.CustomerPerspectiveViewModel);
            CustomerPerspectiveListView.BindingContext = BindingContext;
        }
        public void TabAppearing()
        {
            GlobalConstants.IsFromMainPage = true;
            // The load command is executed with a null parameter.
            vm.LoadCustomersWithInstancesCommand.Execute(null);
        }

        /// <summary>
        /// Wired to each list row's ViewCell, so sender is the cell and the cell's BindingContext
        /// is the row's item.
        /// </summary>
        void OnBindingContextChanged(object sender, EventArgs e)
        {
            base.OnBindingContextChanged();
            if (BindingContext == null)
                return;

            try
            {
                ViewCell viewCell = (ViewCell)sender;
                CustomerPerspective customerPerspectiveItem = viewCell.BindingContext as CustomerPerspective;

                // Clearing first keeps the actions from stacking up when the same cell's binding
                // context changes more than once. Rows that are not perspectives end up with no
                // actions.
                viewCell.ContextActions.Clear();

                if (customerPerspectiveItem != null && customerPerspectiveItem.IsPerspective)
                {
                    MenuItem editAction = new MenuItem()
                    {
                        Text = Translations.Translations.EditTxt,
                        IsDestructive = false,
                    };
                    viewCell.ContextActions.Add(editAction);
                    MenuItem deleteAction = new MenuItem()
                    {
                        Text = Translations.Translations.DeleteLbl,
                        IsDestructive = true,
                    };
                    viewCell.ContextActions.Add(deleteAction);

                    // Binding "." makes each menu item's CommandParameter the row's
                    // CustomerPerspective, which the click handlers read back from the sender.
                    deleteAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                    editAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));

                    // The handler runs later, outside the try block, so exceptions it throws are
                    // not logged by ErrorHelper.
                    editAction.Clicked += async (s, args) =>
                    {
                        if (CheckConnectivity.IsConnected())
                        {
                            CustomerPerspective customerPerspective =
                                (CustomerPerspective)((MenuItem)s).CommandParameter;
                            // Opens the editor for the chosen perspective using its name and
                            // UID_Perspective.
                            await Application.Current.MainPage.Navigation.PushAsync(
                                new PerspectiveView(customerPerspective.Name, customerPerspective.UID_Perspective));
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(Translations.Translations.MirelorLbl, Translations.Translations.NoConnectionTxt, Translations.Translations.OKLbl);
                        }
                    };

                    deleteAction.Clicked += async (s, args) =>
                    {
                        if (CheckConnectivity.IsConnected())
                        {
                            CustomerPerspective customerPerspective =
                                (CustomerPerspective)((MenuItem)s).CommandParameter;
                            // Deletion goes straight to the view model with no confirmation
                            // prompt.
                            vm.DeletePerspective(customerPerspective);
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(Translations.Translations.MirelorLbl, Translations.Translations.NoConnectionTxt, Translations.Translations.OKLbl);
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.Write(ex);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        void Handle_LabelClick(object sender, System.EventArgs e)
        {

        }
    }
}
