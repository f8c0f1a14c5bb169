/*
 * Shows the signed-in user's notifications and keeps the view's list, empty-state flags and edit
 * button in step with the server. Loading starts in the constructor and runs again whenever a
 * TabsViewModel sends the refresh message. GetData reads the user id from the application
 * properties and passes it to GetNotificationList, which asks the notification service for
 * everything from a set number of days back. The service returns a list directly and is also
 * handed UpdateNotificationsList as a callback, and both paths rebuild NotificationList on the
 * main thread and set IsData and IsNoData as an opposite pair. Picking an item opens its alert
 * details, and a successful delete reloads the whole list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Models;
using Mirelor.Mobile.Services;
using Mirelor.Mobile.Services.Database;
using Mirelor.Mobile.Translations;
using Mirelor.Mobile.Views.Screens;
using Xamarin.Forms;

namespace Mirelor.Mobile.ViewModels.Screens
{
    public class NotificationViewModel : BaseViewModel
    {

        #region Private Fields
        private INotificationService _notificationService;
        private IDbService<NotificationList> _notificationDbService;
        private ObservableCollection<NotificationList> _notificationList;
        private NotificationList _selectedNotificationItem;
        private bool _isData;
        private bool _isNoData;
        private string _noDataLbl;
        #endregion

        #region Constructor
        public NotificationViewModel(INotificationService notificationService, IDbService<NotificationList> notificationDbService)

        {
            _notificationService = notificationService;
            _notificationDbService = notificationDbService;
            // GetData is async void, so the constructor returns before any data arrives, and the
            // subscription below is registered while that first load is still running.
            GetData();
            // Each RefreshNotification message from a TabsViewModel triggers a full reload, with
            // this instance registered as the subscriber.
            MessagingCenter.Subscribe<TabsViewModel>(this, GlobalConstants.RefreshNotification,
                 (sender) =>
                 {
                     GetData();
                 });
        }

        #endregion

        #region Public Properties

        public ObservableCollection<NotificationList> NotificationList
        {
            get => _notificationList;
            set
            {
                _notificationList = value;
                RaisePropertyChanged(() => NotificationList);

            }
        }
        public NotificationList SelectedNotificationItem
        {
            get => _selectedNotificationItem;
            set
            {
                _selectedNotificationItem = value;
                RaisePropertyChanged(() => SelectedNotificationItem);

                // Setting the selection to null still raises the change but opens no page, so the
                // view can clear its selection without navigating.
                if (_selectedNotificationItem != null)
                {
                    NavigateNotifications();
                }
            }
        }

        /// <summary>
        /// The loaders in this class always set IsData and IsNoData to opposite values, so exactly
        /// one of the data and no-data views is meant to be visible.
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

        public bool IsNoData
        {
            get => _isNoData;
            set
            {
                _isNoData = value;
                RaisePropertyChanged(() => IsNoData);
            }
        }

        public string NoDataLbl
        {
            get => _noDataLbl;
            set
            {
                _noDataLbl = value;
                RaisePropertyChanged(() => NoDataLbl);
            }
        }

        #endregion

        #region Private Methods
        private async void NavigateNotifications()
        {
            // The item's user id goes into the shared static before the push, so the global
            // already holds it when the details page is built.
            GlobalConstants.AssignedTo = SelectedNotificationItem.UID_User;
            await Application.Current.MainPage.Navigation.PushAsync(new AlertDetailsView(SelectedNotificationItem.UID_Alert));
        }
        #endregion

        #region Public Methods

        public async void GetData()
        {
            // The as-cast gives null if the stored value is not a string, and that null is passed
            // on to the service unchanged.
            string userId = Application.Current.Properties["userId"] as string;
            await GetNotificationList(userId);
        }

        /// <summary>
        /// On success the list is reloaded from the service through GetData instead of removing the
        /// item locally; on failure the list stays as it is. An exception clears the loader and is
        /// logged, with no toast.
        /// </summary>
        public async void DeleteNotification(NotificationList notification)
        {
            try
            {
                IsLoading = true;
                var response = await _notificationService.DeleteNotification(notification.UID_Notification);
                IsLoading = false;
                if (response.isSuccess)
                {
                    ShowToast(Translations.Translations.NotifyDeleteMsg);
                    GetData();
                }
                else
                {
                    ShowToast(Translations.Translations.NotDeleteMsg);
                }
            }
            catch (Exception ex)
            {
                IsLoading = false;

                ErrorHelper.Write(ex);
            }
        }

        public async Task GetNotificationList(string userId)
        {
            try
            {
                // The service receives this callback, so responses it delivers later go through
                // UpdateNotificationsList, which applies the same empty and non-empty rules as
                // this method.
                Action<ServiceResponse<NotificationListResponse>> updateAction = UpdateNotificationsList;

                await GetOfflineNotifications();
                // With NotificationDaysCount set to 7, the cutoff is the current local time minus
                // seven days, then formatted with NotificationDateTimeFormat before being sent.
                var tempDate = DateTime.Now.Subtract(TimeSpan.FromDays(GlobalConstants.NotificationDaysCount));

                var dateString = tempDate.ToString(GlobalConstants.NotificationDateTimeFormat);
                // The loader shows only while IsNotificationsLoad is set, and the flag is cleared
                // right away, so only the first load after it is raised shows the spinner; later
                // refreshes update silently.
                if (GlobalConstants.IsNotificationsLoad)
                {
                    IsLoading = true;
                    GlobalConstants.IsNotificationsLoad = false;
                }
                var notificationListData = await _notificationService.GetNotificationList(dateString, userId, updateAction, true);
                IsLoading = false;
                // A null result makes Any throw, which lands in the catch below and only clears
                // the loader.
                if (notificationListData.Any())
                {

                    // The filled state is applied on the main thread, while the empty state in the
                    // else branch is set on the current thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        NotificationList = new ObservableCollection<NotificationList>(notificationListData);

                        IsData = true;
                        IsNoData = false;
                        NoDataLbl = string.Empty;
                        MessagingCenter.Send(this, GlobalConstants.ShowEdit);

                    });
                }
                else
                {
                    IsNoData = true;
                    IsData = false;
                    NoDataLbl = Translations.Translations.NoDataLbl;
                    MessagingCenter.Send(this, GlobalConstants.HideEdit);
                }
            }
            catch (Exception ex)
            {
                IsLoading = false;
                ErrorHelper.Write(ex);
            }

        }

        /// <summary>
        /// Returns every notification row stored in the local database service.
        /// </summary>
        public async Task<List<NotificationList>> GetOfflineNotifications()
        {
            return await _notificationDbService.GetAsync();
        }



        #endregion

        #region Private Methods

        /// <summary>
        /// Handles responses the service delivers through the callback; a response with null data
        /// changes nothing. The try covers only the scheduling, since anything thrown inside the
        /// main-thread lambda happens later, outside this catch.
        /// </summary>
        private void UpdateNotificationsList(ServiceResponse<NotificationListResponse> notificationServiceResponse)
        {
            try
            {
                if (notificationServiceResponse.data != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        NotificationList = new ObservableCollection<NotificationList>(notificationServiceResponse.data.NotificationList);
                        // The state is decided from the rebuilt collection, so an empty server
                        // list shows the no-data label and hides the edit button.
                        if (!NotificationList.Any())
                        {
                            IsNoData = true;
                            IsData = false;
                            NoDataLbl = Translations.Translations.NoDataLbl;
                            MessagingCenter.Send(this, GlobalConstants.HideEdit);
                        }
                        else
                        {
                            NoDataLbl = string.Empty;
                            MessagingCenter.Send(this, GlobalConstants.ShowEdit);
                            IsNoData = false;
                            IsData = true;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                IsLoading = false;

                ErrorHelper.Write(ex);
            }
        }

        #endregion


    }
}
