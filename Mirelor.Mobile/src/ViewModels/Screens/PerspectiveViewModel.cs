/*
 * Builds a perspective, a named selection of instances grouped by customer, and saves it to the
 * server as either a new perspective or an update to an existing one. Customers and their
 * instances are loaded into CustomerList by DoGetCustomersWithInstances, both from the direct
 * result and through a service callback. Each checkbox toggle goes through CheckedInstance, which
 * copies the flag into SelectedCustomerWithInstances, the only list that CreateNewPerspective
 * reads. Saving turns each customer with checked instances into one filter entry and calls
 * UpdatePerspectiveService when PerspectiveUpdateId is set or CreatePerspectiveService otherwise.
 * A successful save or a confirmed cancel pops the current page off the navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows.Input;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Models;
using Mirelor.Mobile.Services;
using Mirelor.Mobile.Services.Database;
using Mirelor.Mobile.Views.Screens;
using Mirelor.Mobile.Translations;
using IO.Swagger.Model;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Mirelor.Mobile.ViewModels.Screens
{
    public class PerspectiveViewModel : BaseViewModel
    {
        #region Private Fields
        /// <summary>
        /// Holds the customer groups that have had at least one checkbox toggled, at most one group
        /// per customer id; CreateNewPerspective builds its payload only from this list, not from
        /// CustomerList.
        /// </summary>
        public List<CustomersList> SelectedCustomerWithInstances = new List<CustomersList>();
        private readonly ICustomerService _customerService;
        private readonly IPerspectiveService _perspectiveService;
        private readonly IInstanceServices _instanceServices;

        private IDbService<PerspectiveOffline> _offlinePerspectiveDbService;

        private ObservableCollection<CustomersList> _customerList;
        private ObservableCollection<CustomersList> _expCustomerList;
        private string _perspectiveName;
        private bool _isSelected;
        private PerspectiveOffline _perspectiveOffline;
        #endregion

        #region Constructor
        public PerspectiveViewModel(ICustomerService customerService,
            IInstanceServices instanceServices,
            IPerspectiveService perspectiveService,
            IDbService<PerspectiveOffline> offlinePerspectiveDbService,
            PerspectiveOffline perspectiveOffline)
        {
            this._customerService = customerService;
            _perspectiveService = perspectiveService;
            _instanceServices = instanceServices;
            _offlinePerspectiveDbService = offlinePerspectiveDbService;
            _perspectiveOffline = perspectiveOffline;

            GlobalConstants.IsFromMainPage = false;
        }


        #endregion

        #region Public Properties
        /// <summary>
        /// Replaced as a whole by CreateCustomerInstancesGroupModel; CheckedInstance looks customer
        /// groups up here by customer id.
        /// </summary>
        public ObservableCollection<CustomersList> CustomerList
        {
            get => _customerList;
            set
            {
                _customerList = value;
                RaisePropertyChanged(() => CustomerList);
            }
        }
        public ObservableCollection<CustomersList> ExpCustomerList
        {
            get => _expCustomerList;
            set
            {
                _expCustomerList = value;
                RaisePropertyChanged(() => ExpCustomerList);
            }
        }
        public string PerspectiveName
        {
            get => _perspectiveName;
            set
            {
                _perspectiveName = value;
                RaisePropertyChanged(() => PerspectiveName);
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }
        /// <summary>
        /// When non-empty, saving updates the perspective with this id instead of creating a new
        /// one.
        /// </summary>
        public string PerspectiveUpdateId { get; set; }

        #endregion


        #region Public Methods

        public ICommand SavePerspectiveCommand
        {
            get
            {
                // Each read of the property builds a new Command whose handler awaits the save.
                return new Command(async () =>
                {
                    await CreateNewPerspective();
                });
            }
        }

        public async Task CreateNewPerspective()
        {
            try
            {

                // The checks run in order: missing name, then no customer group touched, then no
                // instance checked, then connectivity; each failure shows its own alert and stops
                // the save.
                if (string.IsNullOrEmpty(PerspectiveName))
                {
                    await DisplayAlertDialog(Translations.Translations.Label_Error,
                        Translations.Translations.PerspectiveNameMsg, Translations.Translations.OKLbl);
                    return;
                }


                if (SelectedCustomerWithInstances.Any())
                {

                    var customPerspectiveData = new List<PerspectiveParamsCustomPerspectivePerspectiveData>();

                    // A group stays in the list after all its instances are unchecked again, so
                    // this second test requires at least one checked instance across all groups.
                    if (SelectedCustomerWithInstances.Any(x => x.Any(u => u.IsSelected)))
                    {

                        foreach (var customer in SelectedCustomerWithInstances)
                        {
                            // Customers whose instances are all unchecked are skipped, so each
                            // entry carries at least one instance. Example: customer A with a1
                            // checked and a2 unchecked, plus customer B with nothing checked,
                            // gives one entry, for A with the list [a1].
                            if (customer.Any(x => x.IsSelected))
                            {


                                var selectedInstances = customer.Where(x => x.IsSelected);
                                var instancesList = new List<string>();

                                foreach (var item in selectedInstances)
                                {
                                    instancesList.Add(item.UID_Instance);
                                }



                                var selectedFilter = new PerspectiveParamsCustomPerspectivePerspectiveData(GlobalConstants.Perspective, customer.UID_Customer, instancesList);
                                customPerspectiveData.Add(selectedFilter);
                            }
                        }

                        var perspectiveData = new PerspectiveParamsCustomPerspective(PerspectiveName, customPerspectiveData);

                        // Connectivity is checked only after the payload is built; when offline
                        // nothing is saved and an alert is shown instead.
                        if (CheckConnectivity.IsConnected())
                        {
                            if (!string.IsNullOrEmpty(PerspectiveUpdateId))
                            {
                                var perspectiveParams = new UpdatePerspectiveParams(PerspectiveUpdateId, perspectiveData);
                                await UpdatePerspectiveService(perspectiveParams);
                            }
                            else
                            {
                                var perspectiveParams = new PerspectiveParams(perspectiveData);
                                await CreatePerspectiveService(perspectiveParams);
                            }

                        }
                        else
                        {
                            await DisplayAlertDialog(Translations.Translations.MirelorLbl,
                                Translations.Translations.NoConnectionTxt, Translations.Translations.OKLbl);
                        }
                    }
                    else
                    {
                        await DisplayAlertDialog(Translations.Translations.Label_Error,
                            Translations.Translations.SelectInstanceLbl, Translations.Translations.OKLbl);
                    }
                }
                else
                {
                    await DisplayAlertDialog(Translations.Translations.Label_Error,
                        Translations.Translations.NoInstanceVal, Translations.Translations.OKLbl);
                }
            }
            catch (Exception e)
            {
                IsLoading = false;

                ErrorHelper.Write(e);
            }
            // Reached after the try finishes or the catch runs, but not after the early return for
            // a missing name.
            IsLoading = false;
        }

        /// <summary>
        /// Stores the name returned by the service into PerspectiveName, replacing the typed one; a
        /// null or empty result counts as failure, shows the generic toast and leaves the page
        /// open.
        /// </summary>
        public async Task CreateOfflinePerspectiveService(PerspectiveParams perspectiveModel)
        {
            PerspectiveName = await _perspectiveService.InsertOfflinePerspectiveData(perspectiveModel);


            if (!string.IsNullOrEmpty(PerspectiveName))
            {
                await DisplayToastMessage(PerspectiveName + " " + Translations.Translations.OfflineMsg);
                // MainPage must be a NavigationPage here, because the result of the as-cast is
                // used without a null check.
                await ((Application.Current.MainPage as NavigationPage)).Navigation.PopAsync();
            }
            else
            {
                await DisplayToastMessage(Translations.Translations.PerspectiveMsg);
            }
        }


        public async Task UpdatePerspectiveService(UpdatePerspectiveParams perspectiveModel)
        {
            IsLoading = true;
            var result = await _perspectiveService.UpdatePerspective(perspectiveModel);
            IsLoading = false;
            // A null result counts as failure, the same as isSuccess being false; either case
            // shows the generic PerspectiveMsg toast and keeps the page open.
            if (result != null && result.isSuccess)
            {
                //we need to empty the list because we are using the same ViewModel to edit another perspective - there is no need for the original list anymore
                SelectedCustomerWithInstances = new List<CustomersList>();
                await DisplayToastMessage(PerspectiveName + " " + Translations.Translations.perspectiveUpdateLbl);

                await ((Application.Current.MainPage as NavigationPage)).Navigation.PopAsync();
            }
            else
            {
                await DisplayToastMessage(Translations.Translations.PerspectiveMsg);
            }
        }

        /// <summary>
        /// Unlike the update path, a successful create leaves SelectedCustomerWithInstances as it
        /// is before popping the page.
        /// </summary>
        public async Task CreatePerspectiveService(PerspectiveParams perspectiveModel)
        {
            IsLoading = true;
            var result = await _perspectiveService.CreatePerspective(perspectiveModel);
            IsLoading = false;
            if (result != null && result.isSuccess)
            {
                await DisplayToastMessage(PerspectiveName + " " + Translations.Translations.PersSuccessMsg);

                await ((Application.Current.MainPage as NavigationPage)).Navigation.PopAsync();
            }
            else
            {
                await DisplayToastMessage(Translations.Translations.PerspectiveMsg);
            }
        }


        public ICommand CancelPerspectiveCommand
        {
            get
            {
                return new Command(() =>
                {
                    CancelPerspective();
                });

            }
        }

        /// <summary>
        /// Asks for confirmation first; answering No leaves the name and checkboxes untouched. The
        /// selection list used for saving is not cleared here.
        /// </summary>
        private async void CancelPerspective()
        {
            bool confirmCancel = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Translations.Translations.MirelorLbl, Translations.Translations.CancelPerspective, Translations.Translations.YesLbl, Translations.Translations.NoLbl);
            if (confirmCancel)
            {
                PerspectiveName = string.Empty;

                // ExpCustomerList must be set before a confirmed cancel, since it is iterated
                // without a null check; every instance in every group is unchecked through the
                // ForEach extension from Xamarin.Forms.Internals.
                foreach (var item in ExpCustomerList)
                {
                    item.ForEach(i => i.IsSelected = false
                );

                }

                //Back to perspective listing
                await ((Application.Current.MainPage as NavigationPage)).Navigation.PopAsync();
            }
        }

        #region Instance Selection
        public ICommand checkCommand
        {
            get
            {
                return new Command<Instances>((instance) =>
                {
                    CheckedInstance(instance);
                });

            }
        }

        /// <summary>
        /// A null instance is ignored. The customer group is found in CustomerList by id and added
        /// to SelectedCustomerWithInstances only on the first toggle for that customer, so toggling
        /// a1 and then a2 of the same customer reuses one group. If the instance id is not in the
        /// stored group, filteredInstance is null, and the exception thrown on assignment is logged
        /// by the catch.
        /// </summary>
        private void CheckedInstance(Instances instance)
        {
            try
            {
                if (instance != null)
                {
                    CustomersList selectedCustomer = CustomerList.FirstOrDefault(x => x.UID_Customer.Equals(instance.UID_Customer));
                    if (selectedCustomer != null)
                    {
                        if (!SelectedCustomerWithInstances.Any(x => x.UID_Customer.Equals(instance.UID_Customer)))
                        {
                            SelectedCustomerWithInstances.Add(selectedCustomer);
                        }
                        // The flag goes to the group kept for saving, which stays the same even when
                        // CustomerList is rebuilt later.
                        var filteredInstance = SelectedCustomerWithInstances.First(x => x.UID_Customer.Equals(instance.UID_Customer)).FirstOrDefault(x => x.UID_Instance.Equals(instance.UID_Instance));
                        filteredInstance.IsSelected = instance.IsSelected;
                    }
                }
            }
            catch (Exception ex)
            {

                ErrorHelper.Write(ex);
            }
        }

        #endregion
        /// <summary>
        /// Wraps the lookup with the loader and returns the service response unchanged for the
        /// caller to unpack.
        /// </summary>
        public async Task<ServiceResponse<CustomerWithInstancesDataResponse>> GetInstances(string perspectiveId)
        {
            IsLoading = true;
            var response = await _instanceServices.GetInstancesByPerspective(perspectiveId);
            IsLoading = false;
            return response;
        }

        public ICommand GetCustomersWithInstancesCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await DoGetCustomersWithInstances();
                });
            }
        }
        /// <summary>
        /// The service gets UpdateCustomersDataAction as a callback and also returns a list; both
        /// feed CreateCustomerInstancesGroupModel, so whichever arrives last decides CustomerList.
        /// A null return leaves CustomerList as it was.
        /// </summary>
        public async Task DoGetCustomersWithInstances()
        {

            Action<ServiceResponse<CustomerWithInstancesDataResponse>> updateAction = UpdateCustomersDataAction;
            IsLoading = true;
            var customers = await _customerService.GetCustomersList(updateAction, true);
            IsLoading = false;
            if (customers != null)
            {
                CreateCustomerInstancesGroupModel(customers);
            }
        }

        private void UpdateCustomersDataAction(ServiceResponse<CustomerWithInstancesDataResponse> customerWithInstancesResponse)
        {
            // Only the Customer list is null-checked; the data object itself is read without a
            // check.
            if (customerWithInstancesResponse.data.Customer != null)
            {
                CreateCustomerInstancesGroupModel(customerWithInstancesResponse.data.Customer);
            }
        }


        /// <summary>
        /// Replaces CustomerList with a fresh collection that wraps each customer in a
        /// CustomersList group, keeping input order; an empty input gives an empty list. Groups
        /// already held in SelectedCustomerWithInstances are not replaced by the new ones.
        /// </summary>
        private void CreateCustomerInstancesGroupModel(List<CustomerDataResponse> customers)
        {
            // Assigning before filling raises one property change for the new collection, and each
            // Add then raises its own collection change.
            CustomerList = new ObservableCollection<CustomersList>();
            foreach (CustomerDataResponse customer in customers)
            {
                CustomerList.Add(new CustomersList(customer));
            }



        }
        #endregion
    }
}
