/*
 * Serves the notification list cache-first. GetNotificationList reads the local table; when it has
 * rows, it returns them at once while a background API refresh runs if the device is online. When
 * the table is empty, it waits for the refresh and then re-reads. Every refresh reports its
 * ServiceResponse, success or error, through the caller's action, and a successful one replaces
 * the whole local table. DeleteNotification removes local rows before asking the server to delete.
 */
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Models;
using Mirelor.Mobile.Services.Database;
using Mirelor.Mobile.Views.Screens;
using IO.Swagger.Api;
using IO.Swagger.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Mirelor.Mobile.Services
{
    /// <summary>
    /// NotificationService
    /// </summary>
    public class NotificationService: INotificationService
    {
        IO.Swagger.Api.INotificationApi _notificationApi;
        Mirelor.Mobile.Services.Database.IDbService<Mirelor.Mobile.Models.NotificationList> _notificationDbService;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="notificationApi">API Resources</param>
        /// <param name="notificationDbService">Database Resources</param>
        public NotificationService(INotificationApi notificationApi, Mirelor.Mobile.Services.Database.IDbService<Mirelor.Mobile.Models.NotificationList> notificationDbService)
        {
            _notificationApi = notificationApi;
            _notificationDbService = notificationDbService;
        }
        /// <summary>
        /// Get Notification List
        /// </summary>
        /// <returns>list</returns>
        public async Task<ObservableCollection<Mirelor.Mobile.Models.NotificationList>> GetNotificationList(string date, string userId, Action<ServiceResponse<Mirelor.Mobile.Models.NotificationListResponse>> action, bool haveInstance = false)
        {
           
            // The cache is read before any network call, so the screen has data without waiting.
            ObservableCollection<Mirelor.Mobile.Models.NotificationList> notificationList = new ObservableCollection<Models.NotificationList>(await GetOfflineNotifications());
            if (notificationList.Any())
            {
                // Not awaited: the cached list is returned before the refresh finishes. New data
                // reaches the caller only through action, and any table rewrite happens
                // afterwards. When offline with a filled cache, action is never called.
                if (CheckConnectivity.IsConnected())
                    GetAPINotificationsListAndInsertOffline(date, userId, action);

                return notificationList;
            }
            else
            {
                // With an empty cache the refresh is awaited even offline, so action has already
                // run before the re-read; after a failed call the re-read is still empty.
                await GetAPINotificationsListAndInsertOffline(date, userId, action);
                return new ObservableCollection<Models.NotificationList>(await GetOfflineNotifications());
            }
        }

        /// <summary>
        /// Get API Notification
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public async Task GetAPINotificationsListAndInsertOffline(string date, string userId, Action<ServiceResponse<Mirelor.Mobile.Models.NotificationListResponse>> action)
        {
            List<Mirelor.Mobile.Models.NotificationList> notificationList = new List<Models.NotificationList>();
            ServiceResponse<Mirelor.Mobile.Models.NotificationListResponse> notificationServiceResponse = new ServiceResponse<Models.NotificationListResponse>();

            try
            {
                notificationServiceResponse = await GetAPINotifications(date);
                // Only a successful response is cached; action receives this response, or the
                // error object built from any exception below.
                if (notificationServiceResponse.isSuccess)
                {
                    await InsertOfflineNotifications(notificationServiceResponse.data.NotificationList);
                }
                notificationList = notificationServiceResponse.data.NotificationList;
            }
            catch (Exception e)
            {
                // Errors from the fetch, the cache write or reading the list all become an error
                // response, so action runs once per call either way.
                notificationServiceResponse = ErrorHelper.GetServiceErrorObject<Mirelor.Mobile.Models.NotificationListResponse>(e);
            }
            action(notificationServiceResponse);
        }

        /// <summary>
        /// Get API Notification List
        /// </summary>
        /// <param name="date"></param>
        public async Task<ServiceResponse<Mirelor.Mobile.Models.NotificationListResponse>> GetAPINotifications(string date)
        {
            // The loader is turned off on both the success and the exception path.
            TabsView.ShowLoader?.Invoke(true);
            ServiceResponse<Mirelor.Mobile.Models.NotificationListResponse> notificationListResponse = new ServiceResponse<Models.NotificationListResponse>();
            try
            {
                // The generated client's result is serialized and read back as the app's
                // ServiceResponse; JSON properties with no matching name keep their defaults.
                dynamic response = await _notificationApi.GetNotificationAsync(date);
                notificationListResponse = JsonConvert.DeserializeObject<ServiceResponse<Mirelor.Mobile.Models.NotificationListResponse>>(JsonConvert.SerializeObject(response));
            }
            catch (Exception e)
            {
                TabsView.ShowLoader?.Invoke(false);
                // Failures return an error object instead of throwing.
                return ErrorHelper.GetServiceErrorObject<Mirelor.Mobile.Models.NotificationListResponse>(e);
            }
            TabsView.ShowLoader?.Invoke(false);
            return notificationListResponse;
        }

        /// <summary>
        /// Insert Notifications
        /// </summary>
        /// <param name="notificationList"></param>
        private async Task InsertOfflineNotifications(List<Mirelor.Mobile.Models.NotificationList> notificationList)
        {
            // Clearing first means notifications missing from the response vanish locally. It also
            // means the lookup below only matches repeats within the incoming list, where the last
            // copy wins.
            await _notificationDbService.DeleteAllAsync();
            foreach (Mirelor.Mobile.Models.NotificationList notification in notificationList)
            {
                // GetAsync(id) looks up the primary key and returns null when the row is absent,
                // which chooses between update and insert.
                var savedNotification = await _notificationDbService.GetAsync(notification.UID_Notification);
                if (savedNotification != null)
                    await _notificationDbService.UpdateAsync(notification);
                else
                    await _notificationDbService.InsertAsync(notification);
            }
        }

        /// <summary>
        /// Get Offline Notifications
        /// </summary>
        /// <returns></returns>
        public async Task<List<Mirelor.Mobile.Models.NotificationList>> GetOfflineNotifications()
        {
            return await _notificationDbService.GetAsync();
        }

        /// <summary>
        /// Delete Notification
        /// </summary>
        /// <param name="notificationId"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<Mirelor.Mobile.Models.StringResponse>> DeleteNotification(string notificationId = null)
        {
            ServiceResponse<Mirelor.Mobile.Models.StringResponse> deleteResponse = new ServiceResponse<Models.StringResponse>();
            try
            {
                IO.Swagger.Model.DeleteNotification deleteNotification;
                // A null or empty id means all: the local table is emptied and the server gets a
                // request with a null id.
                if (string.IsNullOrEmpty(notificationId))
                {
                    deleteNotification = new IO.Swagger.Model.DeleteNotification(null);
                    await _notificationDbService.DeleteAllAsync();
                }
                else
                {
                    deleteNotification = new IO.Swagger.Model.DeleteNotification(notificationId);
                    // The local row is removed before the server call, so it stays gone even if
                    // the API call then fails.
                    var offlineData = await _notificationDbService.GetAsync(notificationId);
                    if (offlineData != null)
                        await _notificationDbService.DeleteAsync(offlineData);
                }

                var response = await _notificationApi.DeleteNotificationAsync(deleteNotification);

                deleteResponse = JsonConvert.DeserializeObject<ServiceResponse<Mirelor.Mobile.Models.StringResponse>>(response.ToJson());
            }
            catch (Exception e)
            {
                // Errors from the local delete and from the API both come back as an error
                // response rather than an exception.
                return ErrorHelper.GetServiceErrorObject<Mirelor.Mobile.Models.StringResponse>(e);
            }
            return deleteResponse;
        }
    }
}
