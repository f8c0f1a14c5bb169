/*
 * Issue contract: list alerts for an id scoped by LoadIssueDataType, fetch alert details, list
 * users for an instance, assign or unassign an alert, and post, update or delete comments. Detail
 * and write calls return ServiceResponse, while the two list calls return data directly and take a
 * callback typed for the raw response.
 */
using System.Threading.Tasks;
using IO.Swagger.Api;
using IO.Swagger.Client;
using IO.Swagger.Model;
using System;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using Mirelor.Mobile.Services.Database;

namespace Mirelor.Mobile.Services
{
    public interface IIssuesService
    {
        Task<ObservableCollection<AlertData>> GetIssuesList(string id, LoadIssueDataType loadIssueDataType, Action<ServiceResponse<AlertDataList>> action, bool haveInstance = false);
        Task<ServiceResponse<AlertDetailsResponse>> GetAlertDetails(string alertId);
        Task<List<UserList>> GetUsersList(string instanceId, Action<ServiceResponse<UserListResponse>> action, bool haveInstance = false);
        Task<ServiceResponse<AssignedAlertResponse>> AssignAlert(string userId, string alertId);
        Task<ServiceResponse<StringResponse>> UnAssignAlert(string alertId);
        Task<ServiceResponse<CommentResponse>> PostComment(string alertId, string comment);
        /// <summary>
        /// Update and delete address a comment by its id, while posting addresses the alert
        /// instead.
        /// </summary>
        Task<ServiceResponse<CommentResponse>> UpdateComment(string commentId, string comment);
        Task<ServiceResponse<CommentResponse>> DeleteComment(string commentId);
    }
}
