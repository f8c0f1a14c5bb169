/*
 * Drives the list screen that groups saved perspectives and customers and opens their issues.
 * DoLoadCustomerPerspectives fetches customers from ICustomerService and perspectives from
 * IPerspectiveService, stores each in a plain list, and then rebuilds CustomerPerspectiveGroups
 * from both lists. Each service also receives a callback that replaces its list and rebuilds the
 * groups again when newer data arrives. The empty-state properties IsData, IsNoData and NoDataLbl
 * are set during that rebuild. Selecting an item pushes an issues tab view for it, and deleting a
 * perspective reloads everything.
 */
namespace Mirelor.Mobile.ViewModels.Screens
{
    using Mirelor.Mobile.Models;
    using Mirelor.Mobile.Services;
    using Mirelor.Mobile.Services.Database;
    using Mirelor.Mobile.Views.Screens;
    using Helpers;
    using SkiaSharp;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class CustomerPerspectiveViewModel : BaseViewModel
    {
        private readonly ICustomerService _customerService;
        private ObservableCollection<CustomerPerspectiveGroup> _customerPerspectiveGroups;
        /// <summary>
        /// Customers and Perspectives raise no change notification; the view sees their contents
        /// only after CreateCustomPerspectiveGroups copies them into groups.
        /// </summary>
        public List<CustomersList> _customers;
        public List<Perspective> _perspectives;
        private CustomerPerspective _selectedcustomerPerspectiveItem;
        private readonly IPerspectiveService _perspectiveService;
        private bool _isData;
        private bool _isDataRefresh;
        private string _noDataLbl;
        /// <summary>
        /// Starts true, but the constructor sets IsNoData to false, so the empty-state view stays
        /// hidden until the first group rebuild decides.
        /// </summary>
        private bool _isNoData = true;
        private IDbService<CustomerDataResponse> _customerDbService;

        public CustomerPerspectiveViewModel(ICustomerService customerService, IDbService<CustomerDataResponse> customerDbService, IPerspectiveService perspectiveService)
        {
            _customerService = customerService;
            _perspectiveService = perspectiveService;
            _customerDbService = customerDbService;
            IsNoData = false;
        }

        public ObservableCollection<CustomerPerspectiveGroup> CustomerPerspectiveGroups
        {
            get { return _customerPerspectiveGroups; }
            set
            {
                _customerPerspectiveGroups = value;
                RaisePropertyChanged(() => CustomerPerspectiveGroups);
            }
        }
        public CustomerPerspective SelectedcustomerPerspectiveItem
        {
            get { return _selectedcustomerPerspectiveItem; }
            set
            {
                _selectedcustomerPerspectiveItem = value;
                RaisePropertyChanged(() => SelectedcustomerPerspectiveItem);
                // Every assignment, including null, calls NavigateToAlerts; that method ignores
                // null, so clearing the selection does not navigate.
                NavigateToAlerts();
            }
        }
        public List<CustomersList> Customers
        {
            get { return _customers; }
            set
            {
                _customers = value;
            }
        }
        public List<Perspective> Perspectives
        {
            get { return _perspectives; }
            set
            {
                _perspectives = value;
            }
        }
        public bool IsData
        {
            get
            {
                return _isData;
            }
            set
            {
                _isData = value;
                RaisePropertyChanged(() => IsData);
            }
        }
        public bool IsDataRefresh
        {
            get
            {
                return _isDataRefresh;
            }
            set
            {
                _isDataRefresh = value;
                RaisePropertyChanged(() => IsDataRefresh);
            }
        }
        public bool IsNoData
        {
            get
            {
                return _isNoData;
            }
            set
            {
                _isNoData = value;
                RaisePropertyChanged(() => IsNoData);
            }
        }
        public string NoDataLbl
        {
            get
            {
                return _noDataLbl;
            }
            set
            {
                _noDataLbl = value;
                RaisePropertyChanged(() => NoDataLbl);
            }
        }
        public ICommand DeletePerspectiveCommand
        {
            get { return new Command<CustomerPerspective>((customerPerspective => DeletePerspective(customerPerspective))); }
        }
        public async void DeletePerspective(CustomerPerspective customerPerspective)
        {
            // Being async void, this cannot be awaited by the command, so exceptions are caught
            // here and the spinner is cleared in the catch.
            IsLoading = true;
            try
            {
                var response = await _perspectiveService.DeletePerspective(customerPerspective.UID_Perspective);
                IsLoading = false;
                // A response without data is still followed by a reload; with data, success shows
                // the deleted toast and reloads the groups so the perspective disappears, while
                // failure only shows the not-deleted toast.
                if (response.data != null)
                {
                    if (response.isSuccess)
                    {
                        ShowToast.Invoke(customerPerspective.Name + " " + Translations.Translations.PersDeleteMsg);
                        await DoLoadCustomerPerspectives();
                    }
                    else
                    {
                        ShowToast.Invoke(customerPerspective.Name + " " + Translations.Translations.NotDeleteMsg);
                    }
                }
                else
                {
                    await DoLoadCustomerPerspectives();
                }

            }
            catch (Exception ex)
            {
                IsLoading = false;
                ErrorHelper.Write(ex);
            }
        }

        public ICommand LoadCustomersWithInstancesCommand
        {
            get { return new Command(async() => { await DoLoadCustomerPerspectives(); }); }
        }
        public ICommand RefreshCustomerPerspective
        {
            get { return new Command(async () => await DoRefreshCustomerPerspective()); }
        }
        private async Task DoRefreshCustomerPerspective()
        {
            // IsDataRefresh drives the pull-to-refresh indicator and is cleared once the whole
            // load has finished.
            IsDataRefresh = true;
            await DoLoadCustomerPerspectives();
            IsDataRefresh = false;
        }
        public async Task DoLoadCustomerPerspectives()
        {
            Action<ServiceResponse<CustomerWithInstancesDataResponse>> customerUpdateAction = UpdateCustomersDataAction;
            await GetOfflineCustomers();
            // The full-screen spinner is shown only when IsPerspectivesLoad is set, and the flag
            // is cleared at once, so later loads skip the spinner until other code sets it again.
            if (GlobalConstants.IsPerspectivesLoad)
            {
                IsLoading = true;
                GlobalConstants.IsPerspectivesLoad = false;
            }
            // The returned list is applied now; the callback may deliver another result later,
            // which UpdateCustomersDataAction applies on its own.
            List<CustomerDataResponse> response = await _customerService.GetCustomersList(customerUpdateAction, false);
            IsLoading = false;

            // GlobalConstants.IsCustomers is false for both a null and an empty list, true only
            // when at least one customer came back.
            if (response == null || !response.Any())
            {
                GlobalConstants.IsCustomers = false;
            }
            else
            {
                GlobalConstants.IsCustomers = true;
            }
            // A null result keeps the previous Customers list; an empty one replaces it with an
            // empty list.
            if (response != null)
            {
                UpdateCustomersData(response);
            }
            Action<ServiceResponse<PerspectiveData>> perspectiveUpdateAction = UpdatePerspectiveDataAction;
            var perspectiveResponse = await _perspectiveService.GetPerspectiveList(perspectiveUpdateAction);
            if (perspectiveResponse != null)
            {
                UpdatePerspectiveData(perspectiveResponse);
            }
            // The groups are rebuilt once both lists have been updated, even when either service
            // call returned null.
            CreateCustomPerspectiveGroups();
        }
        private void UpdateCustomersDataAction(ServiceResponse<CustomerWithInstancesDataResponse> customerServiceResponseData)
        {

            // Only a successful callback replaces the customers and rebuilds the groups; a failed
            // one leaves the screen as it is.
            if (customerServiceResponseData.isSuccess)
            {
                UpdateCustomersData(customerServiceResponseData.data.Customer);
                CreateCustomPerspectiveGroups();
            }

        }
        private void UpdateCustomersData(List<CustomerDataResponse> customerResponse)
        {
            Customers = new List<CustomersList>();
            foreach (CustomerDataResponse objCustomer in customerResponse)
            {
                Customers.Add(new CustomersList(objCustomer));
            }

        }
        private void UpdatePerspectiveDataAction(ServiceResponse<PerspectiveData> perspectiveServiceResponseData)
        {

            // An empty perspective list from the callback is ignored, so through this path a
            // refresh can add or change perspectives but does not clear the ones already shown.
            if (perspectiveServiceResponseData.isSuccess && perspectiveServiceResponseData.data.Perspective.Any())
            {
                UpdatePerspectiveData(perspectiveServiceResponseData.data.Perspective);
                CreateCustomPerspectiveGroups();
            }

        }
        private void UpdatePerspectiveData(List<Perspective> perspectives)
        {
            // Both branches assign a new list, so later changes to the caller's list do not reach
            // Perspectives.
            if (perspectives.Any())
            {
                Perspectives = new List<Perspective>(perspectives);
            }
            else
            {
                Perspectives = new List<Perspective>();
            }
        }

        private void CreateCustomPerspectiveGroups()
        {
            try
            {
                // A fresh collection is built on each call and assigned through the property, so
                // the view rebinds to the whole list rather than receiving item changes.
                CustomerPerspectiveGroups = new ObservableCollection<CustomerPerspectiveGroup>();

                // The perspectives group comes first and is added only when it has at least one
                // item, so an empty section is not shown; its items carry UID_Perspective and
                // IsPerspective true.
                CustomerPerspectiveGroup customerPerspectiveGroup = new CustomerPerspectiveGroup(Translations.Translations.Label_Perspective, string.Empty);
                if (Perspectives != null && Perspectives.Any())
                {
                    foreach (Perspective objPerspective in Perspectives)
                    {
                        customerPerspectiveGroup.Add(new CustomerPerspective()
                        {
                            Name = objPerspective.Name_Perspective,
                            UID_Perspective = objPerspective.UID_Perspective,
                            IsPerspective = true

                        });
                    }
                    CustomerPerspectiveGroups.Add(customerPerspectiveGroup);
                }
                else
                {
                    CustomerPerspectiveGroups.Remove(customerPerspectiveGroup);
                }

                customerPerspectiveGroup = new CustomerPerspectiveGroup(Translations.Translations.Label_Customers, string.Empty);
                // The customers group follows the same rule; its items carry UID_Customer and
                // IsPerspective false, which NavigateToAlerts uses to choose the id.
                if (Customers != null && Customers.Any())
                {
                    foreach (CustomersList customer in Customers)
                    {
                        customerPerspectiveGroup.Add(new CustomerPerspective()
                        {
                            Name = customer.Name_Customer,
                            UID_Customer = customer.UID_Customer,
                            IsPerspective = false
                        });
                    }
                    CustomerPerspectiveGroups.Add(customerPerspectiveGroup);
                }
                else
                {
                    CustomerPerspectiveGroups.Remove(customerPerspectiveGroup);
                }

                // The empty-state flags change only when both lists are set; while either is still
                // null the previous flags stay. Example: no customers and two perspectives gives
                // IsData true, IsNoData false and an empty NoDataLbl, while zero of both shows the
                // translated no-data label.
                if (Customers != null && Perspectives != null)
                {
                    if (!Customers.Any() && !Perspectives.Any())
                    {
                        IsData = false;
                        IsNoData = true;
                        NoDataLbl = Translations.Translations.NoDataLbl;
                    }
                    else
                    {
                        IsData = true;
                        IsNoData = false;
                        NoDataLbl = string.Empty;
                    }
                }

            }
            catch (Exception exp)
            {
                // Errors while building are logged and swallowed; CustomerPerspectiveGroups then
                // holds whatever groups were added before the failure.
                ErrorHelper.Write(exp);
            }
        }
        private async Task<List<CustomerDataResponse>> GetOfflineCustomers()
        {
            return await _customerDbService.GetAsync();
        }
        public async void NavigateToAlerts()
        {
            if(SelectedcustomerPerspectiveItem != null)
            {
                // Perspective items open IssuesView with UID_Perspective and
                // LoadIssueDataType.Perspective, customer items with UID_Customer and
                // LoadIssueDataType.Customer; the item's Name is passed to TabsView with it.
                if (SelectedcustomerPerspectiveItem.IsPerspective)
                {
                    await (Application.Current.MainPage as NavigationPage).Navigation.PushAsync(new TabsView(new IssuesView(SelectedcustomerPerspectiveItem.UID_Perspective, LoadIssueDataType.Perspective), SelectedcustomerPerspectiveItem.Name));
                }
                else
                {
                    await (Application.Current.MainPage as NavigationPage).Navigation.PushAsync(new TabsView(new IssuesView(SelectedcustomerPerspectiveItem.UID_Customer, LoadIssueDataType.Customer), SelectedcustomerPerspectiveItem.Name));
                }
            }

        }
    }
}
