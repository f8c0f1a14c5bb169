/*
 * Notification contract that lists notifications for a date and user id, taking a callback typed
 * for the raw response, and deletes a notification, with notificationId defaulting to null.
 */
using System.Threading.Tasks;
using IO.Swagger.Api;
using IO.Swagger.Client;
using IO.Swagger.Model;
using System;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Models;
using Mirelor.Mobile.Services;
using System.Collections.ObjectModel;
using Mirelor.Mobile.DependencyServices;
using Mirelor.Mobile.Services.Database;

namespace Mirelor.Mobile.Services
{
    public interface INotificationService
    {
        Task<ObservableCollection<NotificationList>> GetNotificationList(string date, string userId, Action<ServiceResponse<NotificationListResponse>> action, bool haveInstance = false);
        Task<ServiceResponse<StringResponse>> DeleteNotification(string notificationId = null);

    }
}
