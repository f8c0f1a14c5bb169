/*
 * Backs the screen that assigns or unassigns the current alert. GetUsersList fetches users for an
 * instance through IIssuesService and fills UsersList with an Unassigned row followed by user
 * rows. It also passes UpdateUsersList as a callback that rebuilds the same collection when the
 * service reports newer data. Picking a row sets SelectedUser, whose setter starts
 * HandleUserSelection: that records the chosen name in GlobalConstants, routes to assign or
 * unassign by the row's assignAlertType, pops the page and clears the selection. The alert id and
 * the current assignee are read from GlobalConstants, so they must be set before this screen acts
 * on them.
 */
namespace Mirelor.Mobile.ViewModels.Screens
{
    using Mirelor.Mobile.Helpers;
    using Mirelor.Mobile.Models;
    using Mirelor.Mobile.Services;
    using Mirelor.Mobile.Services.Database;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public class AssignViewModel : BaseViewModel
    {
        private IIssuesService _issuesService;
        private IDbService<AlertData> _alertsDbService;
        private bool _isTopBarLoader;
        /// <summary>
        /// Signed-in user's id, read once from the application properties when the view model is
        /// built; `as string` yields null for a value that is not a string. Every access check
        /// below compares against this copy, so later changes to the property are not seen here.
        /// </summary>
        private string userId = Application.Current.Properties["userId"] as string;
        private ObservableCollection<UserList> _usersList;
        private UserList _selectedUser;
        public AssignViewModel(IIssuesService issuesService, IDbService<AlertData> alertsDbService)
        {
            _issuesService = issuesService;
            _alertsDbService = alertsDbService;
            // Both flags are reset on construction, so GoBack takes the single-page PopAsync path
            // unless other code sets IsNotification after this point.
            GlobalConstants.IsNotification = false;
            GlobalConstants.IsFromMainPage = false;
        }
        public bool IsTopBarLoader
        {
            get { return _isTopBarLoader; }
            set
            {
                _isTopBarLoader = value;
                RaisePropertyChanged(() => IsTopBarLoader);
            }
        }
        public ObservableCollection<UserList> UsersList
        {
            get
            {
                return _usersList;
            }
            set
            {
                _usersList = value;
                RaisePropertyChanged(() => UsersList);
            }
        }
        public UserList SelectedUser
        {
            get { return _selectedUser; }
            set
            {
                _selectedUser = value;
                RaisePropertyChanged(() => SelectedUser);
                // The null check lets HandleUserSelection reset SelectedUser to null without
                // starting another selection. The returned task is not awaited, so the setter
                // returns before the assign or unassign call finishes.
                if (SelectedUser != null)
                {
                    HandleUserSelection();
                }
            }
        }

        public ICommand GoBackCommand
        {
            get { return new Command(() => GoBack()); }
        }
        private async void GoBack()
        {
            if (GlobalConstants.IsNotification)
            {
                await Application.Current.MainPage.Navigation.PopToRootAsync();
            }
            else
            {
                await Application.Current.MainPage.Navigation.PopAsync();
            }
        }
        private async Task HandleUserSelection()
        {
            // AssignedName is set before the service call, so it holds the chosen name even when
            // the call is refused or fails. The page is popped after HandleAlerts completes
            // whatever the outcome, because HandleAlerts swallows its exceptions.
            GlobalConstants.AssignedName = SelectedUser.First_Name + " " + SelectedUser.Last_Name;
            await HandleAlerts(SelectedUser.UID_User, GlobalConstants.AlertId, SelectedUser.assignAlertType);
            await Application.Current.MainPage.Navigation.PopAsync();
            SelectedUser = null;
        }
        public async Task HandleAlerts(string userId, string alertId, AssignAlertType assignAlertType)
        {
            try
            {
                // Only AssignAlertType.UnAssigned goes to DoUnAssigned; any other value is treated
                // as an assignment to the given user.
                if (AssignAlertType.UnAssigned.Equals(assignAlertType))
                {
                    await DoUnAssigned();
                }
                else
                {
                    await DoAssign(userId, alertId);
                }
            }
            catch (Exception exp)
            {
                // Any failure, including one thrown mid-request, clears the spinner and is logged
                // rather than rethrown, so the caller still goes on to pop the page.
                IsLoading = false;
                ErrorHelper.Write(exp);
            }
        }
        private async Task DoAssign(string assignUser, string alertId)
        {
            // Assigning goes ahead only when the chosen user is the signed-in user; anyone else
            // gets the NoAccess toast and no service call. A failed assign response shows nothing.
            if (userId.Equals(assignUser))
            {
                IsLoading = true;
                ServiceResponse<AssignedAlertResponse> assignedServiceResponseData = await _issuesService.AssignAlert(assignUser, alertId);
                IsLoading = false;
                if (assignedServiceResponseData.isSuccess)
                {
                    await DisplayToastMessage(assignedServiceResponseData.data.Message);
                }
            }
            else
            {
                await DisplayToastMessage(Translations.Translations.NoAccess);
            }
        }

        private async Task DoUnAssigned()
        {
            // With no assignee recorded in GlobalConstants the method returns silently with no
            // toast; otherwise only that assignee may unassign, and the toast shows either the
            // service's message or its error description.
            if (!string.IsNullOrEmpty(GlobalConstants.AssignedUserId))
            {
                if (userId.Equals(GlobalConstants.AssignedUserId))
                {
                    IsLoading = true;
                    var response = await _issuesService.UnAssignAlert(GlobalConstants.AlertId);
                    IsLoading = false;
                    if (response.isSuccess)
                    {
                        await DisplayToastMessage(response.data.Message);
                    }
                    else
                    {
                        await DisplayToastMessage(response.error.errorDescription);
                    }
                }
                else
                {
                    await DisplayToastMessage(Translations.Translations.NoAccess);
                }
            }
        }
        public async Task GetUsersList(string instanceId)
        {
            try
            {
                // The service may invoke this callback later with refreshed data; UpdateUsersList
                // then rebuilds UsersList in place.
                Action<ServiceResponse<UserListResponse>> userListUpdateAction = UpdateUsersList;
                List<UserList> userList = await _issuesService.GetUsersList(instanceId, userListUpdateAction, true);
                if (userList != null)

                {
                    // A null result leaves UsersList untouched. Otherwise a new collection
                    // replaces the old one, with the Unassigned row always first and a placeholder
                    // icon name put in wherever a kept user's Profile_Image is empty.
                    UsersList = new ObservableCollection<UserList>();
                    UsersList.Add(new UserList()
                    {
                        First_Name = Translations.Translations.UnAssignedLblTxt,
                        Last_Name = "",
                        Profile_Image = "UserIcon",
                        assignAlertType = AssignAlertType.UnAssigned,
                        UID_User = userId
                    });
                    foreach (UserList user in userList)
                    {
                        if (userId.Equals(user.UID_User))
                        {
                            if (string.IsNullOrEmpty(user.Profile_Image))
                            {
                                user.Profile_Image = "UserIcon";
                            }
                            UsersList.Add(user);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                IsLoading = false;
                ErrorHelper.Write(ex);
            }
        }
        private void UpdateUsersList(ServiceResponse<UserListResponse> userServiceResponse)
        {
            // A failed refresh keeps the list shown; a callback that arrives before GetUsersList
            // built the collection builds it here.
            if (userServiceResponse.data == null)
                return;
            if (UsersList == null)
                UsersList = new ObservableCollection<UserList>();
            // Clearing and refilling keeps the same collection instance, so bound views update
            // through collection-change events rather than a property change.
            UsersList.Clear();
            UsersList.Add(new UserList()
            {
                First_Name = Translations.Translations.UnAssignedLblTxt,
                Profile_Image = "UserIcon",
                assignAlertType = AssignAlertType.UnAssigned,
            });
            foreach (UserList user in userServiceResponse.data.userList)
            {
                if (userId.Equals(user.UID_User))
                {
                    if (string.IsNullOrEmpty(user.Profile_Image))
                    {
                        user.Profile_Image = "UserIcon";
                    }
                    UsersList.Add(user);
                }
            }
        }
    }
}
