/*
 * Shows customers and their instances in a grouped list whose customer groups expand or collapse
 * when their header is tapped. The constructor stores the perspective name and id on the view
 * model and starts the load. Once the view model has filled CustomerList, UpdateListContent
 * rebuilds the groups. When a perspective id was given, it also fetches that perspective's
 * instances, marks the matching ones selected and adds their groups to the view model's selection.
 * Pull-to-refresh reruns the same load.
 */
using Mirelor.Mobile.Models;
using Mirelor.Mobile.ViewModels.Screens;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Mirelor.Mobile.ViewModels.Base;
using Mirelor.Mobile.Services;
using Acr.UserDialogs;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Translations;

namespace Mirelor.Mobile.Views.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PerspectiveView : BaseView
    {

        /// <summary>
        /// Built from vm.CustomerList in the same order, so a position in this collection is also a
        /// position in CustomerList. It is replaced on every rebuild.
        /// </summary>
        ObservableCollection<CustomersList> _expandedGroups;
        PerspectiveViewModel vm;
        string _perspectiveId;

        public PerspectiveView(string perspectiveName = null, string perspectiveId = null)
        {
            InitializeComponent();
            vm = BindingContext as PerspectiveViewModel;
            SetBaseViewModel(vm);
            vm.PerspectiveName = perspectiveName;
            vm.PerspectiveUpdateId = perspectiveId;
            _perspectiveId = perspectiveId;
   
            // Not awaited, so the constructor returns before customers have loaded.
            GetCustomers();
        }

        private async Task GetCustomers()
        {
            await vm.DoGetCustomersWithInstances();
            if (vm.CustomerList != null)
            {
                // With a null list the groups are left as they were.
                UpdateListContent();
            }
        }

        private async Task<ServiceResponse<CustomerWithInstancesDataResponse>> GetInstancesbyPerspectiveId(string perspectiveId)
        {
            return await vm.GetInstances(perspectiveId);
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            GlobalConstants.IsFromMainPage = true;
            vm.CancelPerspectiveCommand.Execute(null);
            // Returning true stops the platform's default back navigation, leaving the exit to the
            // view model's cancel command.
            return true;
        }

        async void GoBack_Clicked(object sender, EventArgs e)
        {
            bool backTrigger = await this.DisplayAlert(Translations.Translations.MirelorLbl, Translations.Translations.DismissPerspective, Translations.Translations.YesLbl, Translations.Translations.NoLbl);
            if (backTrigger == true)
            {
                await Navigation.PopAsync();
            }
        }

        void Header_Tapped(object sender, EventArgs e)
        {
            var tappedArgs = (TappedEventArgs)e;

            // The tapped parameter is looked up in the current groups, and its position selects
            // the customer to toggle. For example, tapping the third header flips
            // vm.CustomerList[2].Expanded, and the list is then rebuilt from CustomerList.
            int index = _expandedGroups.IndexOf((CustomersList)tappedArgs.Parameter);
            vm.CustomerList[index].Expanded = !vm.CustomerList[index].Expanded;
            UpdateListContent();
        }

        private async void UpdateListContent()
        {
            _expandedGroups = new ObservableCollection<CustomersList>();
            
            foreach (var customer in vm.CustomerList)
            {
                CustomersList group = new CustomersList(customer, true);

                _expandedGroups.Add(group);
            }

            if (!string.IsNullOrEmpty(_perspectiveId))
            {
                var res = await GetInstancesbyPerspectiveId(_perspectiveId);

                // Only customers that have at least one instance in the response and a group with
                // the same UID_Customer are considered.
                foreach (var item in res.data.Customer)
                {
                    if (item.Instances.Any())
                    { 
                        var customerGroup = _expandedGroups.FirstOrDefault(x => x.UID_Customer.Equals(item.UID_Customer));
                        
                        if (customerGroup != null && customerGroup.Any())
                        {
                            foreach (var groupInstance in customerGroup)
                            {
                                var instance = item.Instances.FirstOrDefault(x => x.UID_Instance.Equals(groupInstance.UID_Instance));
                                if (instance != null)
                                {
                                    groupInstance.IsSelected = true;
                                    // A customer's group is added to the selection at most once,
                                    // even when several of its instances match.
                                    if (!vm.SelectedCustomerWithInstances.Any(x => x.UID_Customer.Equals(instance.UID_Customer)))
                                    {
                                        vm.SelectedCustomerWithInstances.Add(customerGroup);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Assigned after the selection pass so that the list and vm.ExpCustomerList share the
            // same collection with its flags already set.
            GroupedView.ItemsSource = _expandedGroups;
            vm.ExpCustomerList = _expandedGroups;
        }


        private async void GroupedView_Refreshing(object sender, EventArgs e)
        {
            // The spinner stays until the reload has finished.
            GroupedView.IsRefreshing = true;
            // UpdateListContent is async void, so this await can finish before the perspective
            // instances have been fetched and marked.
            await GetCustomers();
            GroupedView.IsRefreshing = false;
        }
    }
}
