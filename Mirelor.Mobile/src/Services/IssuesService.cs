/*
 * Serves alert lists, alert details, assignable users and alert comments by combining a remote API
 * with a local store behind the IDbService instances. List calls read the store first. When the
 * device is connected, they refresh from the API in the background or the foreground, hand the API
 * response to the caller's callback and then rewrite the store with the new data. The store is
 * shared state: each alert refresh clears the user, instance, rule, customer, comment and alert
 * tables and writes them again, and the offline reader rebuilds each alert's links from those
 * tables by case-insensitive id matches. Calls for a single alert or comment go straight to the
 * API, return failures as error ServiceResponse objects instead of throwing, and leave the store
 * untouched.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Models;
using Mirelor.Mobile.Services.Database;
using Mirelor.Mobile.Views.Screens;
using IO.Swagger.Api;
using IO.Swagger.Model;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Mirelor.Mobile.Services
{
    /// <summary>
    /// Each API result is turned into the app's ServiceResponse type by a JSON round trip, so the
    /// generated model and the app model must agree on property names for a field to carry over.
    /// </summary>
    public class IssuesService : IIssuesService
    {

        private IAlertApi _alertApi;
        private readonly ICommentApi _commentApi;

        /// <summary>
        /// Tables of the local store; InsertOfflineAlerts empties the alert, user, instance, rule,
        /// customer and comment tables together, while perspective filters are only read here.
        /// </summary>
        private readonly IDbService<AlertData> _alertsDbService;
        private readonly IDbService<Rule> _ruleDbService;
        private readonly IDbService<Instance> _instanceDbService;
        private readonly IDbService<Customer> _customerDbService;
        private readonly IDbService<PerspectiveFilter> _perspectiveFilterDbService;
        private readonly IDbService<Priority> _priorityDbService;
        private readonly IDbService<AlertComment> _commentsDbService;
        private readonly IDbService<UserList> _userListDbService;
        public IssuesService(IAlertApi alertApi, ICommentApi commentApi, IDbService<AlertData> alertsDbService, IDbService<Rule> ruleDbService, IDbService<Instance> instanceDbService, IDbService<Customer> customerDbService, IDbService<PerspectiveFilter> perspectiveFilterDbService, IDbService<UserList> userListDbService, IDbService<Priority> priorityDbService, IDbService<User> userDbService, IDbService<AlertComment> commentsDbService)
        {
            _alertApi = alertApi;
            _commentApi = commentApi;
            _alertsDbService = alertsDbService;
            _instanceDbService = instanceDbService;
            _ruleDbService = ruleDbService;
            _customerDbService = customerDbService;
            _perspectiveFilterDbService = perspectiveFilterDbService;
            _userListDbService = userListDbService;
            _priorityDbService = priorityDbService;
            _commentsDbService = commentsDbService;
        }

        /// <summary>
        /// Stored alerts win when there are any and GlobalConstants.IsAlertsClear is false: they
        /// return at once, and a refresh that is not awaited starts only if the device is
        /// connected, its result reaching the caller only through action. Otherwise a connected
        /// device waits for the API list, and an offline one gets a second read of the store. For
        /// example, with 5 matching stored alerts and no network, those 5 return and action is
        /// never called; with none stored and a network, the call waits and returns the API's list.
        /// </summary>
        public async Task<ObservableCollection<AlertData>> GetIssuesList(string id, LoadIssueDataType loadIssueDataType, Action<ServiceResponse<AlertDataList>> action, bool haveInstance = false)
        {
            ObservableCollection<AlertData> alertsList = new ObservableCollection<AlertData>(await GetOfflineAlerts(id, loadIssueDataType));
            if (alertsList.Any() && !GlobalConstants.IsAlertsClear)
            {
                // The task is not awaited, so its exceptions are not seen here, and the list
                // returned below can be older than the one action later receives.
                Task.Run(() =>
                {
                    if (CheckConnectivity.IsConnected())
                    {
                        GetAPIAlertsAndInsertOffline(action, loadIssueDataType, id);
                    }
                });
                return alertsList;
            }
            else
            {
                if (CheckConnectivity.IsConnected())
                {
                    return await GetAPIAlertsAndInsertOffline(action, loadIssueDataType, id);
                }
                else
                {
                    return new ObservableCollection<AlertData>(await GetOfflineAlerts(id, loadIssueDataType));
                }
            }
        }
        /// <summary>
        /// Clears GlobalConstants.IsAlertsClear so that later GetIssuesList calls may serve the
        /// store again, shows the tabs loader, fetches the list for the requested kind and passes
        /// the response to action before any write begins. A LoadIssueDataType other than the three
        /// handled cases leaves the response null: action receives null, the loader is hidden and
        /// an empty collection returns.
        /// </summary>
        private async Task<ObservableCollection<AlertData>> GetAPIAlertsAndInsertOffline(Action<ServiceResponse<AlertDataList>> action, LoadIssueDataType loadIssueDataType, string id)
        {
            ServiceResponse<AlertDataList> responseAPIAlerts = null;
            GlobalConstants.IsAlertsClear = false;
            Device.BeginInvokeOnMainThread(() => TabsView.ShowLoader?.Invoke(true));
            switch (loadIssueDataType)
            {

                case LoadIssueDataType.All:
                    responseAPIAlerts = await GetAlertsFromAPI(id);
                    break;
                case LoadIssueDataType.Customer:
                    responseAPIAlerts = await GetAlertsOnCustomersFromAPI(id);
                    break;
                case LoadIssueDataType.Perspective:
                    responseAPIAlerts = await GetAlertsOnPerspectiveFromAPI(id);
                    break;
                default:
                    break;
            }

            // For the All and Customer fetches, the awaited calls use ConfigureAwait(false), so
            // action can run on a thread-pool thread rather than the UI thread.
            action(responseAPIAlerts);
            if (responseAPIAlerts != null && responseAPIAlerts.isSuccess && responseAPIAlerts.data != null)
            {
                // The offline write is not awaited, so the returned list can be ahead of the local
                // store for a while. The loader is hidden at the end of that write.
                Task.Run(async () =>
            {
                await InsertOfflineAlerts(responseAPIAlerts.data.task);
            });
            }
            else
            {
                // Nothing to write, so the loader is hidden now.
                Device.BeginInvokeOnMainThread(() => TabsView.ShowLoader?.Invoke(false));
            }
            // The returned AlertData objects are the same instances that the background write
            // stamps with UID_Alert values.
            return responseAPIAlerts?.data?.task ?? new ObservableCollection<AlertData>();
        }

        /// <summary>
        /// Asks for the user's alerts over the last 90 days and flags each one IsAllIssues, which
        /// is the only mark GetOfflineAlerts uses to choose alerts for the All view.
        /// </summary>
        async Task<ServiceResponse<AlertDataList>> GetAlertsFromAPI(string userId)
        {

            int lastDays = 90;
            try
            {
                var response = await _alertApi.GetAlertsAsync(GlobalConstants.User, userId, lastDays).ConfigureAwait(false);
                var alerts = JsonConvert.DeserializeObject<ServiceResponse<AlertDataList>>(response.ToJson());
                // A response whose data is null throws here, and the catch turns that into an
                // error response.
                foreach (var alert in alerts.data.task)
                {
                    alert.IsAllIssues = true;
                }
                return alerts;
            }
            catch (Exception ex)
            {
                return ErrorHelper.GetServiceErrorObject<AlertDataList>(ex);
            }


        }

        /// <summary>
        /// Passes no day count and leaves IsAllIssues false, so once these alerts are stored,
        /// GetOfflineAlerts does not show them under the All filter.
        /// </summary>
        async Task<ServiceResponse<AlertDataList>> GetAlertsOnCustomersFromAPI(string customerId)
        {
            try
            {
                var response = await _alertApi.GetAlertsAsync(GlobalConstants.Customer, customerId).ConfigureAwait(false);
                return JsonConvert.DeserializeObject<ServiceResponse<AlertDataList>>(response.ToJson());

            }
            catch (Exception ex)
            {
                return ErrorHelper.GetServiceErrorObject<AlertDataList>(ex);
            }

        }

        async Task<ServiceResponse<AlertDataList>> GetAlertsOnPerspectiveFromAPI(string perspectiveId)
        {

            try
            {
                // Awaited without ConfigureAwait(false), so the continuation returns to the
                // caller's context.
                var response = await _alertApi.GetAlertsAsync(GlobalConstants.Perspective, perspectiveId);
                return JsonConvert.DeserializeObject<ServiceResponse<AlertDataList>>(response.ToJson());
            }
            catch (Exception ex)
            {
                return ErrorHelper.GetServiceErrorObject<AlertDataList>(ex);
            }


        }

        public async Task<ServiceResponse<AlertDetailsResponse>> GetAlertDetails(string alertId)
        {
            // The loader is hidden on both the success and the exception path.
            AlertDetailsView.ShowLoader?.Invoke(true);
            ServiceResponse<AlertDetailsResponse> alertDetailsResponse = new ServiceResponse<AlertDetailsResponse>();
            try
            {
                var response = await _alertApi.GetAlertDetailsAsync(alertId).ConfigureAwait(false);
                // A JSON round trip maps the generated response onto
                // ServiceResponse<AlertDetailsResponse> by matching property names.
                alertDetailsResponse = JsonConvert.DeserializeObject<ServiceResponse<AlertDetailsResponse>>(JsonConvert.SerializeObject(response));

            }
            catch (Exception ex)
            {
                AlertDetailsView.ShowLoader?.Invoke(false);
                return ErrorHelper.GetServiceErrorObject<AlertDetailsResponse>(ex);
            }
            AlertDetailsView.ShowLoader?.Invoke(false);
            return alertDetailsResponse;


        }

        /// <summary>
        /// Returns the users already stored, then, if connected, starts a refresh that is not
        /// awaited. Fresh data reaches the caller only through action, after it has been written to
        /// the store. With no network, action is never invoked.
        /// </summary>
        public async Task<List<UserList>> GetUsersList(string instanceId, Action<ServiceResponse<UserListResponse>> action, bool haveInstance = false)
        {
            var userList = await _userListDbService.GetAsync();
            try
            {
                if (CheckConnectivity.IsConnected())
                {
                    GetAPIUsersListAndInsertOffline(action, instanceId);
                }
                return userList;
            }
            catch (Exception ex)
            {
                ErrorHelper.Write(ex);
            }
            return userList;
        }

        /// <summary>
        /// This call is not awaited, so an exception here would not reach GetUsersList's catch. It
        /// becomes an error response instead: the loader is hidden and the callback still runs.
        /// </summary>
        private async Task GetAPIUsersListAndInsertOffline(Action<ServiceResponse<UserListResponse>> action, string instanceId)
        {
            AssignView.ShowLoader?.Invoke(true);
            ServiceResponse<UserListResponse> serviceResponse;
            try
            {
                var response = await _alertApi.GetUserListAsync(instanceId).ConfigureAwait(false);
                string dataString = JsonConvert.SerializeObject(response);
                serviceResponse = JsonConvert.DeserializeObject<ServiceResponse<UserListResponse>>(dataString);
                // Only a successful response is written to the store; a failed one is still passed
                // to action.
                if (serviceResponse.isSuccess)
                {
                    await InsertOfflineUsers(serviceResponse.data.userList);
                }
            }
            catch (Exception ex)
            {
                serviceResponse = ErrorHelper.GetServiceErrorObject<UserListResponse>(ex);
            }
            AssignView.ShowLoader?.Invoke(false);
            action(serviceResponse);
        }
        /// <summary>
        /// Handles users one at a time in list order. A null list throws, which
        /// GetAPIUsersListAndInsertOffline turns into an error response.
        /// </summary>
        private async Task InsertOfflineUsers(List<UserList> userList)
        {
            foreach (UserList userItem in userList)
            {
                // A user already stored is updated, a new one inserted.
                if (await _userListDbService.GetAsync(userItem.UID_User) != null)
                {
                    await _userListDbService.UpdateAsync(userItem);
                }
                else
                {
                    await _userListDbService.InsertAsync(userItem);
                }
            }
        }

        /// <summary>
        /// Returns the API's answer as a ServiceResponse; any exception, including a network
        /// failure, comes back as an ErrorHelper error object. The stored alert and user rows are
        /// not changed here.
        /// </summary>
        public async Task<ServiceResponse<AssignedAlertResponse>> AssignAlert(string userId, string alertId)
        {
            var assignAlertResponse = new ServiceResponse<AssignedAlertResponse>();

            var assignAlertParams = new AssignParams(userId,alertId);
            assignAlertParams.UserId = userId;
            assignAlertParams.AlertId = alertId;

            try
            {
                var response = await _alertApi.AssignAlertToUserAsync(assignAlertParams);
                assignAlertResponse = JsonConvert.DeserializeObject<ServiceResponse<AssignedAlertResponse>>(JsonConvert.SerializeObject(response));


            }
            catch (Exception ex)
            {

                return ErrorHelper.GetServiceErrorObject<AssignedAlertResponse>(ex);
            }
            return assignAlertResponse;

        }


        /// <summary>
        /// Only the API's answer is returned: stored AlertComment rows change at the next alert
        /// refresh, when InsertOfflineAlerts rewrites them.
        /// </summary>
        public async Task<ServiceResponse<CommentResponse>> PostComment(string alertId, string comment)
        {
            var commentResponse = new ServiceResponse<CommentResponse>();

            var commentParams = new CommentParams(alertId, comment);
            commentParams.AlertId = alertId;
            commentParams.Comment = comment ;
            try
            {
                var response = await _commentApi.PostCommentAsync(commentParams).ConfigureAwait(false);
                commentResponse = JsonConvert.DeserializeObject<ServiceResponse<CommentResponse>>(JsonConvert.SerializeObject(response));

            }
            catch (Exception ex)
            {

                return ErrorHelper.GetServiceErrorObject<CommentResponse>(ex);
            }
            return commentResponse;

        }
        /// <summary>
        /// Identifies the comment by its id alone. As with PostComment, the stored comments are
        /// left as they are.
        /// </summary>
        public async Task<ServiceResponse<CommentResponse>> UpdateComment(string commentId, string comment)
        {
            var commentResponse = new ServiceResponse<CommentResponse>();

            var commentParams = new UpdateCommentParams(commentId, comment);
            try
            {
                var response = await _commentApi.UpdateCommentAsync(commentParams);
                commentResponse = JsonConvert.DeserializeObject<ServiceResponse<CommentResponse>>(JsonConvert.SerializeObject(response));


            }
            catch (Exception ex)
            {

                return ErrorHelper.GetServiceErrorObject<CommentResponse>(ex);
            }
            return commentResponse;

        }

        /// <summary>
        /// Deletes by comment id; a stored copy of the comment stays until the next alert refresh
        /// rewrites the comment table.
        /// </summary>
        public async Task<ServiceResponse<CommentResponse>> DeleteComment(string commentId)
        {
            var commentResponse = new ServiceResponse<CommentResponse>();

            var commentParams = new DeleteCommentParams(commentId);
            try
            {
                var response = await _commentApi.DeleteCommentAsync(commentParams);

                commentResponse = JsonConvert.DeserializeObject<ServiceResponse<CommentResponse>>(JsonConvert.SerializeObject(response));


            }
            catch (Exception ex)
            {

                return ErrorHelper.GetServiceErrorObject<CommentResponse>(ex);
            }
            return commentResponse;

        }

        #region Offline
        /// <summary>
        /// Loads every stored alert, attaches its Instance, Rule, the instance's Customer and the
        /// assigned User by case-insensitive id match, then filters for the requested view.
        /// Failures are logged and not thrown. For example, an alert whose instance has no stored
        /// match gets a null Instance, the Customer line throws, and the method returns the list as
        /// built so far, which is empty when the throw comes during the join.
        /// </summary>
        private async Task<List<AlertData>> GetOfflineAlerts(string id, LoadIssueDataType loadIssueDataType)
        {
            var allAlerts = await _alertsDbService.GetAsync();
            var filteredAlerts = new List<AlertData>();
            try
            {
                var localInstances = await _instanceDbService.GetAsync();
                var localRules = await _ruleDbService.GetAsync();
                var localInstanceCustomers = await _customerDbService.GetAsync();
                var usersList = await _userListDbService.GetAsync();


                foreach (var alert in allAlerts)
                {
                    alert.Instance = localInstances.FirstOrDefault(x => x.UID_Instance.ToLower().Equals(alert.UID_Instance.ToLower()));
                    alert.Rule = localRules.FirstOrDefault(x => x.UID_Rule.ToLower().Equals(alert.UID_Rule.ToLower()));
                    alert.Instance.Customer = localInstanceCustomers.FirstOrDefault(x => x.UID_Customer.ToLower().Equals(alert.Instance.UID_Customer.ToLower()));
                    // An unassigned alert has a null Assigned_To, so Equals(null) is false for
                    // every user and alert.User stays null.
                    alert.User = usersList.FirstOrDefault(x =>x.UID_User.ToLower().Equals(alert.Assigned_To?.ToLower()));

                }

                switch (loadIssueDataType)
                {
                  
                    case LoadIssueDataType.All:
                        filteredAlerts = allAlerts.Where(x => x.IsAllIssues.Equals(true)).ToList();
                        break;
                    case LoadIssueDataType.Customer:
                        // Here id is a customer id, compared with the customer id of the alert's
                        // linked instance.
                        filteredAlerts = allAlerts.Where(x => x.Instance.UID_Customer.ToLower().Equals(id.ToLower())).ToList();
                        break;
                    case LoadIssueDataType.Perspective:
                        // Reads the filters whose perspective id matches id, ignoring case; each
                        // filter names an instance that belongs to the perspective.
                        var perspectiveFilters = await _perspectiveFilterDbService.GetAsync<List<PerspectiveFilter>>(x => x.UID_Perspective.ToLower().Equals(id.ToLower()), null);
                        // Keeps one filter per instance id, ignoring case, so an instance listed
                        // several times adds its alerts only once: filters for instances "A", "a"
                        // and "B" form two groups and add the alerts of A and of B once each.
                        var items = perspectiveFilters.GroupBy(x => x.UID_Instance.ToLower()).Select(x => x.FirstOrDefault()).ToList();
                        foreach (var perspFilteritem in items)
                        {
                            var tempAlerts = allAlerts.Where(x => x.UID_Instance.ToLower().Equals(perspFilteritem.UID_Instance.ToLower())).ToList();
                            filteredAlerts.AddRange(tempAlerts);
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.Write(ex);
            }
            return filteredAlerts;
        }

        /// <summary>
        /// Replaces the store with alertsList. Six tables are emptied first, so afterwards the
        /// store holds only this list's alerts, users, instances, rules, customers and comments,
        /// while perspective filters remain. The offline All view therefore shows alerts only when
        /// the last fetch came from GetAlertsFromAPI.
        /// </summary>
        private async Task InsertOfflineAlerts(ObservableCollection<AlertData> alertsList)
        {
            // The deletes sit outside the try, so an exception from them faults the Task.Run task
            // instead of being logged.
            await _userListDbService.DeleteAllAsync();
            await _instanceDbService.DeleteAllAsync();
            await _ruleDbService.DeleteAllAsync();
            await _customerDbService.DeleteAllAsync();
            await _commentsDbService.DeleteAllAsync();
            await _alertsDbService.DeleteAllAsync();
            try
            {
                foreach (AlertData alert in alertsList)
                {
                    // Stamps the alert's id onto its rule, instance and customer; the existence
                    // checks below use this id to match child rows to their alert. An alert
                    // lacking any of these throws and ends the write for the remaining alerts.
                    alert.Rule.UID_Alert = alert.UID_Alert;
                    alert.Instance.UID_Alert = alert.UID_Alert;
                    alert.Instance.Customer.UID_Alert = alert.UID_Alert;
                    // Each check reloads the whole table. Because the tables were just emptied,
                    // the update branch runs only when the list repeats an id; otherwise a row is
                    // inserted.
                    var tempAlerts = await _alertsDbService.GetAsync();
                    if (tempAlerts.FirstOrDefault(x => x.UID_Alert.ToLower().Equals(alert.UID_Alert.ToLower())) != null)
                    {
                        await _alertsDbService.UpdateAsync(alert);
                    }
                    else
                    {
                        await _alertsDbService.InsertAsync(alert);
                    }
                    // Users are matched by UID_User, ignoring case: a user assigned to three
                    // alerts is inserted for the first and updated for the other two.
                    var tempUsers = await _userListDbService.GetAsync();
                    if (tempUsers.FirstOrDefault(x => x.UID_User.ToLower().Equals(alert.User?.UID_User.ToLower())) != null)
                    {
                        await _userListDbService.UpdateAsync(alert.User);
                    }
                    else
                    {
                        await _userListDbService.InsertAsync(alert.User);
                    }

                    var instances = await _instanceDbService.GetAsync();
                    if (instances.FirstOrDefault(x => x.UID_Alert.ToLower().Equals(alert.UID_Alert.ToLower())) != null)
                    {
                        await _instanceDbService.UpdateAsync(alert.Instance);
                    }
                    else
                    {
                        await _instanceDbService.InsertAsync(alert.Instance);
                    }
                    var rules = await _ruleDbService.GetAsync();
                    if (rules.FirstOrDefault(x => x.UID_Alert.ToLower().Equals(alert.UID_Alert.ToLower())) != null)
                    {
                        await _ruleDbService.UpdateAsync(alert.Rule);
                    }
                    else
                    {
                        await _ruleDbService.InsertAsync(alert.Rule);
                    }

                    var customers = await _customerDbService.GetAsync();
                    if (customers.FirstOrDefault(x => x.UID_Alert.ToLower().Equals(alert.UID_Alert.ToLower())) != null)
                    {
                        await _customerDbService.UpdateAsync(alert.Instance.Customer);
                    }
                    else
                    {
                        await _customerDbService.InsertAsync(alert.Instance.Customer);
                    }
                    // Comments are matched by their own UID_AlertComment, not by the alert id.
                    if (alert.AlertComments != null)
                    {
                        foreach (var comment in alert.AlertComments)
                        {
                            var allComments = await _commentsDbService.GetAsync();
                            if (allComments.FirstOrDefault(x => x.UID_AlertComment.ToLower().Equals(comment.UID_AlertComment.ToLower())) != null)
                            {
                                await _commentsDbService.UpdateAsync(comment);
                            }
                            else
                            {
                                await _commentsDbService.InsertAsync(comment);
                            }
                        }
                    }

                }
                // Hides the loader shown by GetAPIAlertsAndInsertOffline; a write that throws
                // inside the try is only logged and never reaches this line.
                Device.BeginInvokeOnMainThread(() => TabsView.ShowLoader?.Invoke(false));
            }
            catch (Exception ex)
            {
                ErrorHelper.Write(ex);
            }
        }



        #endregion

        /// <summary>
        /// Sends only the alert id. The outcome comes back as a ServiceResponse, errors included,
        /// and the store is not touched.
        /// </summary>
        public async Task<ServiceResponse<StringResponse>> UnAssignAlert(string alertId)
        {
            var assignAlertResponse = new ServiceResponse<StringResponse>();

            var unAssignAlertParams = new UnAssignParams(alertId);
            try
            {
                var response = await _alertApi.UnassignAlertAsync(unAssignAlertParams);
                assignAlertResponse = JsonConvert.DeserializeObject<ServiceResponse<StringResponse>>(JsonConvert.SerializeObject(response));


            }
            catch (Exception ex)
            {

                return ErrorHelper.GetServiceErrorObject<StringResponse>(ex);
            }
            return assignAlertResponse;
        }
    }
}
