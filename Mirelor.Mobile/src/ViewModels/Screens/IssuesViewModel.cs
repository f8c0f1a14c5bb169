/*
 * Loads issues from the issues service, splits them by status into three tab entries (open,
 * assigned, closed) and lets the user narrow the closed tab by age. GetTaskList is called directly
 * or through the refresh command and queries with LoadIssueTypeId and LoadIssueDataType. Both its
 * return value and the UpdateIssuesList callback can replace IssuesList, and each path then runs
 * FillAlertTypeCollection on the main thread. FillAlertTypeCollection builds the status partitions
 * that DoFilter reads, so it must run before any filter is applied. Selecting an issue stores its
 * ids in GlobalConstants, starts a users-list request for its instance and pushes a details page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Models;
using Mirelor.Mobile.Services;
using Mirelor.Mobile.Services.Database;
using Mirelor.Mobile.Translations;
using Mirelor.Mobile.Views.Screens;
using Xamarin.Forms;

namespace Mirelor.Mobile.ViewModels.Screens
{
    /// <summary>
    /// Relies on IsLoading from BaseViewModel and on static GlobalConstants state: IsIssuesLoad is
    /// read when loading, and the alert, instance and assignee ids are written when an issue is
    /// selected.
    /// </summary>
    public class IssuesViewModel : BaseViewModel
    {
        readonly IIssuesService _issuesService;
        IDbService<AlertData> _alertsDbService;
        IDbService<UserList> _userDbService;
        /// <summary>
        /// Rebuilt on every FillAlertTypeCollection. closedIssues stays unfiltered and is the
        /// source every DoFilter call narrows from.
        /// </summary>
        ObservableCollection<AlertData> openIssues;
        ObservableCollection<AlertData> assignedIssues;
        ObservableCollection<AlertData> closedIssues;
        /// <summary>
        /// Backing list of the three tab entries; index 0 is open, 1 is assigned and 2 is closed.
        /// </summary>
        ObservableCollection<TemplateCollection> _issuesTypecollection;

        string _alertTypeText;

        /// <summary>
        /// Starts in the data state, with IsData true and IsNoData false, until the first load
        /// decides between data and empty.
        /// </summary>
        public IssuesViewModel(
            IIssuesService issuesService, IDbService<AlertData> alertsDbService, IDbService<UserList> userDbService)
        {
            _issuesService = issuesService;
            _alertsDbService = alertsDbService;
            this._userDbService = userDbService;
            IsNoData = false;
            IsData = true;
        }

        #region Bindable Properties

        public ObservableCollection<TemplateCollection> IssuesTypeCollection
        {
            get => _issuesTypecollection;
            set
            {
                _issuesTypecollection = value;
                RaisePropertyChanged(() => IssuesTypeCollection);
            }
        }

        public string AlertTypeText { get => _alertTypeText; set { _alertTypeText = value; RaisePropertyChanged(() => AlertTypeText); } }

        #endregion

        private string _loadIssueTypeId;

        /// <summary>
        /// Sent with LoadIssueDataType as the query to GetIssuesList, so set both before calling
        /// GetTaskList.
        /// </summary>
        public string LoadIssueTypeId
        {
            get => _loadIssueTypeId;
            set
            {
                _loadIssueTypeId = value;
                RaisePropertyChanged(() => LoadIssueTypeId);
            }
        }

        private LoadIssueDataType _loadIssueDataType;

        public LoadIssueDataType LoadIssueDataType
        {
            get => _loadIssueDataType;
            set
            {
                _loadIssueDataType = value;
                RaisePropertyChanged(() => LoadIssueDataType);
            }
        }

        private int _selectedAlertTypePosition;

        /// <summary>
        /// Setting the position also updates SelectedAlertType and AlertTypeText through
        /// SetAlertTypeAndText, after the change notification for the position itself.
        /// </summary>
        public int SelectedAlertTypePosition
        {
            get => _selectedAlertTypePosition;
            set
            {
                _selectedAlertTypePosition = value;
                RaisePropertyChanged(() => SelectedAlertTypePosition);
                SetAlertTypeAndText(SelectedAlertTypePosition);
            }
        }

        private AlertType _selectedAlertType;
        public AlertType SelectedAlertType
        {
            get => _selectedAlertType;
            set
            {
                _selectedAlertType = value;
                RaisePropertyChanged(() => SelectedAlertType);
            }
        }

        /// <summary>
        /// Maps 0, 1 and 2 to not assigned, assigned and solved, each with its translated label;
        /// any other position leaves both the type and the label as they were.
        /// </summary>
        void SetAlertTypeAndText(int selectedAlertTypePosition)
        {
            switch (selectedAlertTypePosition)
            {
                case 0:
                    SelectedAlertType = AlertType.NotAssigned;
                    AlertTypeText = Translations.Translations.NotAssignedLbl;
                    break;
                case 1:
                    SelectedAlertType = AlertType.Assigned;
                    AlertTypeText = Translations.Translations.AssignedLbl;
                    break;
                case 2:
                    SelectedAlertType = AlertType.Solved;
                    AlertTypeText = Translations.Translations.SolvedLbl;
                    break;
            }
        }

        private bool _areAlertsRefreshing;
        /// <summary>
        /// Set true at the start and false at the end of DoRefreshAlerts, each time on the main
        /// thread.
        /// </summary>
        public bool AreAlertsRefreshing
        {
            get => _areAlertsRefreshing;
            set
            {
                _areAlertsRefreshing = value;
                RaisePropertyChanged(() => AreAlertsRefreshing);
            }
        }

        private ObservableCollection<AlertData> _issuesList;
        /// <summary>
        /// The latest fetched issues; every tab entry is derived from it by
        /// FillAlertTypeCollection.
        /// </summary>
        public ObservableCollection<AlertData> IssuesList
        {
            get => _issuesList;
            set
            {
                _issuesList = value;
                RaisePropertyChanged(() => IssuesList);
            }
        }
        private ObservableCollection<AlertData> _allIssuesList;
        public ObservableCollection<AlertData> AllIssuesList
        {
            get => _allIssuesList;
            set
            {
                _allIssuesList = value;
                RaisePropertyChanged(() => AllIssuesList);
            }
        }
        private bool _isData;
        /// <summary>
        /// IsData and IsNoData are set as an opposite pair wherever this class changes them.
        /// </summary>
        public bool IsData
        {
            get => _isData;
            set
            {
                _isData = value;
                RaisePropertyChanged(() => IsData);
            }
        }
        private bool _isNoData;
        public bool IsNoData
        {
            get => _isNoData;
            set
            {
                _isNoData = value;
                RaisePropertyChanged(() => IsNoData);
            }
        }
        private string _noDataLbl;
        public string NoDataLbl
        {
            get => _noDataLbl;
            set
            {
                _noDataLbl = value;
                RaisePropertyChanged(() => NoDataLbl);
            }
        }



        private string _filterType;
        /// <summary>
        /// The last filter label passed to DoFilter. It survives reloads, so
        /// FillAlertTypeCollection reapplies it to newly fetched closed issues and uses the 7-day
        /// label only while it is empty.
        /// </summary>
        public string FilterType
        {
            get => _filterType;
            set
            {
                _filterType = value;
                RaisePropertyChanged(() => FilterType);
            }
        }

        private AlertData _selectedAlertItem;
        public AlertData SelectedAlertItem
        {
            get => _selectedAlertItem;
            set
            {
                // The equality guard suppresses repeat notifications and ends the reset to null
                // below after a single nested call.
                if (_selectedAlertItem == value)
                    return;

                _selectedAlertItem = value;
                RaisePropertyChanged(() => SelectedAlertItem);

                if (_selectedAlertItem != null)
                {
                    // InstanceId must be stored before GetUsersList starts, because that method
                    // reads it from GlobalConstants rather than taking a parameter.
                    GlobalConstants.AlertId = _selectedAlertItem.UID_Alert;

                    GlobalConstants.InstanceId = _selectedAlertItem.UID_Instance;
                    GlobalConstants.AssignedTo = _selectedAlertItem.Assigned_To;

                    // Fire-and-forget on the thread pool; GetUsersList catches its own exceptions,
                    // so a failure is only logged.
                    Task.Run(async () => await GetUsersList());

                        ((Application.Current.MainPage as NavigationPage).Navigation).PushAsync(
                         new AlertDetailsView(_selectedAlertItem.UID_Alert));
                   
                    // Reset through the property, so the bound list drops its selection too and
                    // the next tap on the same item opens it again.
                    SelectedAlertItem = null;
                }
            }
        }


        /// <summary>
        /// Requests the users of the instance in GlobalConstants.InstanceId, with results delivered
        /// to UpdateUsersList. The catch also clears IsLoading.
        /// </summary>
        public async Task GetUsersList()
        {
            try
            {
                Action<ServiceResponse<UserListResponse>> action = UpdateUsersList;

                await _issuesService.GetUsersList(GlobalConstants.InstanceId, action, true);
            }
            catch (Exception e)
            {
                IsLoading = false;
                ErrorHelper.Write(e);
            }
        }
        private void UpdateUsersList(ServiceResponse<UserListResponse> userServiceResponse)
        {

        }


        public async Task GetTaskList()
        {
            try
            {
                Action<ServiceResponse<AlertDataList>> alertsAction = UpdateIssuesList;
                // Only the first load after IsIssuesLoad is raised shows the busy indicator. The
                // flag is consumed here, so later refreshes don't show it.
                if (GlobalConstants.IsIssuesLoad)
                {
                    IsLoading = true;
                    GlobalConstants.IsIssuesLoad = false;

                }
                var alertsResponse = new ObservableCollection<AlertData>();
                // The service call runs on the thread pool. Its returned collection replaces
                // IssuesList only when not null, and UpdateIssuesList may also set the list if the
                // service invokes the callback.
                await Task.Run(async () =>
                {
                    alertsResponse = await _issuesService.GetIssuesList(
                      LoadIssueTypeId, LoadIssueDataType, alertsAction, true);
                });
                IsLoading = false;
   
                if (alertsResponse != null)
                {
                    IssuesList = alertsResponse;
                }
                
                // If neither path has ever set IssuesList, it is still null here and Any throws;
                // the catch then clears IsLoading and logs the error.
                if (IssuesList.Any())
                {
                    // BeginInvokeOnMainThread only queues the work, so this await finishes once
                    // the UI update is queued, not after it has run.
                    await Task.Run(() =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            FillAlertTypeCollection();
                            IsData = true;
                            IsNoData = false;
                        });
                    });
                    return;
                    
                }
                // Reached only for an empty list, which switches to the empty state with the
                // translated no-data label.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsData = false;
                    IsNoData = true;
                    NoDataLbl = Translations.Translations.NoDataLbl;
                });
            }


            catch (Exception e)
            {
                IsLoading = false;
                ErrorHelper.Write(e);
            }
        }

        /// <summary>
        /// Service callback, declared async void to fit the Action delegate. A response with null
        /// data leaves the list and the data/empty states untouched, but IsLoading is still
        /// cleared.
        /// </summary>
        private async void UpdateIssuesList(ServiceResponse<AlertDataList> serviceResponse)
        {
            IsLoading = false;
      
            if (serviceResponse.data != null)
            {

                IssuesList = serviceResponse.data.task;

                if (IssuesList.Any())
                {
                    await Task.Run(() =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            FillAlertTypeCollection();
                            IsData = true;
                            IsNoData = false;
                        });
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsData = false;
                        IsNoData = true;
                        NoDataLbl = Translations.Translations.NoDataLbl;
                    });
                }
            }
        }

        /// <summary>
        /// Splits IssuesList by Status and fills the three tab entries. A tab with issues gets them
        /// newest first by Updated_Date and the data flags; a tab without issues gets a null list
        /// and the no-data flag.
        /// </summary>
        void FillAlertTypeCollection()
        {
            try
            {
                // Status is compared with the enum's integer value, so an issue whose status
                // matches none of the three values lands in no tab.
                openIssues = new ObservableCollection<AlertData>(IssuesList.Where(x => x.Status.Equals((int)AlertStatusType.Open)));
                assignedIssues = new ObservableCollection<AlertData>(IssuesList.Where(x => x.Status.Equals((int)AlertStatusType.Assigned)));
                closedIssues = new ObservableCollection<AlertData>(IssuesList.Where(x => x.Status.Equals((int)AlertStatusType.Closed)));

                // The three tab entries are created once, through the property so the bound view
                // gets them, and then reused. Later loads update the same objects the view is
                // bound to. The indexing below assumes exactly three entries exist.
                if (_issuesTypecollection == null)
                {
                    IssuesTypeCollection = new ObservableCollection<TemplateCollection>
                {
                    new TemplateCollection(),
                    new TemplateCollection(),
                    new TemplateCollection(),
                };
                }

                if (openIssues.Any())
                {
                    IssuesTypeCollection[0].Obscollection = openIssues == null || !openIssues.Any() ? new ObservableCollection<AlertData>()
                                         : new ObservableCollection<AlertData>(openIssues.OrderByDescending(x => x.Updated_Date).ToList());
                    IssuesTypeCollection[0].IsDataAvailable = true;
                    IssuesTypeCollection[0].IsNoDataAvailable = false;
                    IssuesTypeCollection[0].IsClosed = false;
                }
                else
                {
                    IssuesTypeCollection[0].IsNoDataAvailable = true;
                    IssuesTypeCollection[0].IsDataAvailable = IssuesTypeCollection[0].IsClosed = false;
                    IssuesTypeCollection[0].Obscollection = null;
                }

                if (assignedIssues.Any())
                {
                    IssuesTypeCollection[1].Obscollection = assignedIssues == null || !assignedIssues.Any() ? new ObservableCollection<AlertData>()
                                         : new ObservableCollection<AlertData>(assignedIssues.OrderByDescending(x => x.Updated_Date).ToList());
                    IssuesTypeCollection[1].IsDataAvailable = true;
                    IssuesTypeCollection[1].IsNoDataAvailable = false;
                    IssuesTypeCollection[1].IsClosed = false;
                }
                else
                {
                    IssuesTypeCollection[1].IsNoDataAvailable = true;
                    IssuesTypeCollection[1].IsDataAvailable = IssuesTypeCollection[0].IsClosed = false;
                    IssuesTypeCollection[1].Obscollection = null;
                }

                if (closedIssues.Any())
                {
                    IssuesTypeCollection[2].Obscollection = closedIssues == null || !closedIssues.Any() ? new ObservableCollection<AlertData>()
                                           : new ObservableCollection<AlertData>(closedIssues.OrderByDescending(x => x.Updated_Date).ToList());
                    IssuesTypeCollection[2].IsDataAvailable = true;
                    IssuesTypeCollection[2].IsNoDataAvailable = false;
                    IssuesTypeCollection[2].IsClosed = true;

                    // The closed tab is first set to every closed issue and then narrowed by
                    // DoFilter, using the saved FilterType or, when none is saved, the 7-day
                    // label.
                    if (string.IsNullOrEmpty(FilterType))
                    {
                        DoFilter(Translations.Translations.days3Txt);
                    }
                    else
                    {
                        DoFilter(FilterType);
                    }
                }
                else
                {
                    IssuesTypeCollection[2].IsNoDataAvailable = true;
                    IssuesTypeCollection[2].IsDataAvailable = false;
                    IssuesTypeCollection[2].IsClosed = true;
                    IssuesTypeCollection[2].Obscollection = null;
                    // With no closed issues this stores AllTxt as FilterType. The next load that
                    // does have closed issues then shows all of them instead of the 7-day default.
                    DoFilter(Translations.Translations.AllTxt);
                }
            }
            catch (Exception e)
            {
                // A failure, such as a null IssuesList, is logged and can leave the tabs partly
                // updated.
                ErrorHelper.Write(e);
            }
        }

        /// <summary>
        /// Reads all locally stored alerts through the alerts database service.
        /// </summary>
        async Task<List<AlertData>> GetOfflineAlerts() => await _alertsDbService.GetAsync();



        #region Commands

        /// <summary>
        /// Expression-bodied, so each read of the property creates a new Command.
        /// </summary>
        public ICommand RefreshAlertsCommand => new Command(async () => await DoRefreshAlerts());

        /// <summary>
        /// Raises the refresh flag on the main thread, runs GetTaskList off it, then clears the
        /// flag. GetTaskList catches its own exceptions, so the flag is always cleared.
        /// </summary>
        private async Task DoRefreshAlerts()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                AreAlertsRefreshing = true;
            });

            await Task.Run(async () =>
            {
                await GetTaskList();
            });

            Device.BeginInvokeOnMainThread(() =>
            {
                AreAlertsRefreshing = false;
            });
        }
        #endregion



        /// <summary>
        /// Passes the tapped filter label straight to DoFilter; a null parameter throws at the
        /// first Equals there.
        /// </summary>
        public ICommand FilterClickCommand => new Command<string>((commandParameter) =>
        {
            DoFilter(commandParameter);
        });


        /// <summary>
        /// Always filters from the full closedIssues partition, not the tab's current contents, so
        /// going from a narrow window back to All restores every closed issue. closedIssues must
        /// already exist, or the first Any or Where throws.
        /// </summary>
        void DoFilter(string commandParameter)
        {
            // Ages are measured from UTC now and TotalDays is fractional. An issue updated 6.9
            // days ago passes the 7-day window, but one updated exactly 7 days ago does not.
            var today = DateTime.UtcNow;

            // Stored before matching, so a label that matches no branch still becomes FilterType
            // while the tabs stay unchanged.
            FilterType = commandParameter;


            if (commandParameter.Equals(Translations.Translations.AllTxt))
            {
                // For All, the closed tab shows every closed issue when there are any; otherwise
                // it switches to its empty state.
                if (closedIssues.Any() && IssuesTypeCollection != null && IssuesTypeCollection.Any() && IssuesTypeCollection[2] != null)
                {
                    HandlingClosedRecords(closedIssues);
                }
                else
                {
                    HandlingEmptyRecords();
                }
            }
            else if (commandParameter.Equals(Translations.Translations.days1Txt))
            {
                // days1Txt keeps issues under 30 days old. For example, an issue updated 10 days
                // ago passes here and with days2Txt (under 15), but not with days3Txt (under 7).
                var records = closedIssues.Where(x => (today - x.Updated_Date).TotalDays < 30);

                // An empty match also gives the empty state, so a window with no recent issues
                // shows the no-data view rather than an empty list.
                if (closedIssues.Any() && IssuesTypeCollection != null && IssuesTypeCollection.Any() && IssuesTypeCollection[2] != null
                    && records.Any())
                {

                    HandlingClosedRecords(records);
                }
                else
                {
                    HandlingEmptyRecords();
                }
            }
            else if (commandParameter.Equals(Translations.Translations.days2Txt))
            {
                var records = closedIssues.Where(x => (today - x.Updated_Date).TotalDays < 15);

                if (closedIssues.Any() && IssuesTypeCollection != null && IssuesTypeCollection.Any() &&
                    IssuesTypeCollection[2] != null && records.Any())
                {
                    HandlingClosedRecords(records);
                }
                else
                {
                    HandlingEmptyRecords();
                }
            }
            else if (commandParameter.Equals(Translations.Translations.days3Txt))
            {
                var records = closedIssues.Where(x => (today - x.Updated_Date).TotalDays < 7);

                if (closedIssues.Any() && IssuesTypeCollection != null && IssuesTypeCollection.Any() && IssuesTypeCollection[2] != null
                    && records.Any())
                {
                    HandlingClosedRecords(records);
                }
                else
                {
                    HandlingEmptyRecords();
                }
            }
        }








        /// <summary>
        /// Replaces the closed tab's list with the given records, newest Updated_Date first, and
        /// marks the tab as having data.
        /// </summary>
        void HandlingClosedRecords(IEnumerable<AlertData> records)
        {
            IssuesTypeCollection[2].Obscollection = new ObservableCollection<AlertData>(records.OrderByDescending(x => x.Updated_Date).ToList());
            IssuesTypeCollection[2].IsDataAvailable = true;
            IssuesTypeCollection[2].IsNoDataAvailable = false;
            IssuesTypeCollection[2].IsClosed = true;
        }

        /// <summary>
        /// Empty state for the closed tab; IsClosed keeps whatever value it had before.
        /// </summary>
        void HandlingEmptyRecords()
        {
            IssuesTypeCollection[2].IsNoDataAvailable = true;
            IssuesTypeCollection[2].IsDataAvailable = false;
            IssuesTypeCollection[2].Obscollection = null;
        }
    }
}
