// Stand-in for the generated IO.Swagger API clients: the eight interfaces and classes the app
// registers, with the methods its services call. Each call goes to the in-process Backend.
using System.Threading.Tasks;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    public interface IAccountApi
    {
        Task<ResponseModel> LoginAsync(LoginParams body);
        Task<ResponseModel> SsoLoginAsync(SSOLoginParams body);
        Task<ResponseModel> ForgotPasswordAsync(ForgotParams body);
        Task<ResponseModel> UpdatePasswordAsync(UpdatePasswordParams body);
        Task<ResponseModel> GetPushNotificationAsync(GetPushNotificationParams body);
        Task<ResponseModel> PostProfilePictureAsync(PostProfilePicture body);
        Task<ResponseModel> GetProfilePictureAsync();
        Task<ResponseModel> RemoveProfilePictureAsync();
    }

    /// <summary>
    /// Each method hands Backend only the body fields its handler reads, where a generated client
    /// would serialise the whole body into its request.
    /// </summary>
    public class AccountApi : IAccountApi
    {
        public Task<ResponseModel> LoginAsync(LoginParams body) => Backend.Call(false, (b, u) => b.Login(body.Email, body.Password));
        /// <summary>
        /// Only UserPrincipalName, or Mail when that is null, reaches the server; every other field
        /// of the SSO body is dropped.
        /// </summary>
        public Task<ResponseModel> SsoLoginAsync(SSOLoginParams body) => Backend.Call(false, (b, u) => b.SsoLogin(body.UserPrincipalName ?? body.Mail));
        public Task<ResponseModel> ForgotPasswordAsync(ForgotParams body) => Backend.Call(false, (b, u) => b.ForgotPassword(body.Email));
        public Task<ResponseModel> UpdatePasswordAsync(UpdatePasswordParams body) => Backend.Call(true, (b, u) => b.UpdatePassword(u, body.CurrentPassword, body.NewPassword));
        public Task<ResponseModel> GetPushNotificationAsync(GetPushNotificationParams body) => Backend.Call(true, (b, u) => b.NotifyMe(u, body.IsNotifyMe));
        public Task<ResponseModel> PostProfilePictureAsync(PostProfilePicture body) => Backend.Call(true, (b, u) => b.PostPicture(u, body.Image));
        public Task<ResponseModel> GetProfilePictureAsync() => Backend.Call(true, (b, u) => b.GetPicture(u));
        public Task<ResponseModel> RemoveProfilePictureAsync() => Backend.Call(true, (b, u) => b.RemovePicture(u));
    }

    public interface IAlertApi
    {
        Task<ResponseModel> GetAlertsAsync(string type, string id, int? lastDays = null);
        Task<ResponseModel> GetAlertDetailsAsync(string alertId);
        Task<ResponseModel> GetUserListAsync(string instanceId);
        Task<ResponseModel> AssignAlertToUserAsync(AssignParams body);
        Task<ResponseModel> UnassignAlertAsync(UnAssignParams body);
    }

    public class AlertApi : IAlertApi
    {
        public Task<ResponseModel> GetAlertsAsync(string type, string id, int? lastDays = null) => Backend.Call(true, (b, u) => b.GetAlerts(u, type, id, lastDays));
        public Task<ResponseModel> GetAlertDetailsAsync(string alertId) => Backend.Call(true, (b, u) => b.GetAlertDetails(alertId));
        public Task<ResponseModel> GetUserListAsync(string instanceId) => Backend.Call(true, (b, u) => b.GetUserList(instanceId));
        public Task<ResponseModel> AssignAlertToUserAsync(AssignParams body) => Backend.Call(true, (b, u) => b.Assign(body.AlertId, body.UserId));
        /// <summary>
        /// Unassigning reuses Assign with a null user, where the generated client calls an
        /// operation of its own; DeleteCommentAsync below likewise reuses UpdateComment with null
        /// text.
        /// </summary>
        public Task<ResponseModel> UnassignAlertAsync(UnAssignParams body) => Backend.Call(true, (b, u) => b.Assign(body.AlertId, null));
    }

    public interface ICommentApi
    {
        Task<ResponseModel> PostCommentAsync(CommentParams body);
        Task<ResponseModel> UpdateCommentAsync(UpdateCommentParams body);
        Task<ResponseModel> DeleteCommentAsync(DeleteCommentParams body);
    }

    public class CommentApi : ICommentApi
    {
        public Task<ResponseModel> PostCommentAsync(CommentParams body) => Backend.Call(true, (b, u) => b.PostComment(u, body.AlertId, body.Comment));
        public Task<ResponseModel> UpdateCommentAsync(UpdateCommentParams body) => Backend.Call(true, (b, u) => b.UpdateComment(u, body.CommentId, body.Comment));
        public Task<ResponseModel> DeleteCommentAsync(DeleteCommentParams body) => Backend.Call(true, (b, u) => b.UpdateComment(u, body.CommentId, null));
    }

    public interface ICustomerApi
    {
        Task<ResponseModel> GetCustomerAsync();
    }

    public class CustomerApi : ICustomerApi
    {
        public Task<ResponseModel> GetCustomerAsync() => Backend.Call(true, (b, u) => b.GetCustomers(null));
    }

    public interface IInstanceApi
    {
        Task<ResponseModel> GetInstanceByCriteriaAsync(string type, string id);
    }

    public class InstanceApi : IInstanceApi
    {
        /// <summary>
        /// The type argument is ignored: id is always taken as a perspective id, whereas the
        /// generated client sends both values to the server.
        /// </summary>
        public Task<ResponseModel> GetInstanceByCriteriaAsync(string type, string id) => Backend.Call(true, (b, u) => b.GetCustomers(id));
    }

    public interface INotificationApi
    {
        Task<ResponseModel> GetNotificationAsync(string date);
        Task<ResponseModel> DeleteNotificationAsync(DeleteNotification body);
    }

    public class NotificationApi : INotificationApi
    {
        public Task<ResponseModel> GetNotificationAsync(string date) => Backend.Call(true, (b, u) => b.GetNotifications(u, date));
        public Task<ResponseModel> DeleteNotificationAsync(DeleteNotification body) => Backend.Call(true, (b, u) => b.DeleteNotifications(u, body.NotificationId));
    }

    public interface IPerspectiveApi
    {
        Task<ResponseModel> GetPerspectivesAsync();
        Task<ResponseModel> PostPerspectiveAsync(PerspectiveParams body);
        Task<ResponseModel> UpdatePerspectiveAsync(UpdatePerspectiveParams body);
        Task<ResponseModel> DeletePerspectiveAsync(DeletePerspectiveParams body);
    }

    public class PerspectiveApi : IPerspectiveApi
    {
        public Task<ResponseModel> GetPerspectivesAsync() => Backend.Call(true, (b, u) => b.GetPerspectives(u));
        public Task<ResponseModel> PostPerspectiveAsync(PerspectiveParams body) => Backend.Call(true, (b, u) => b.SavePerspective(u, null, body.CustomPerspective));
        public Task<ResponseModel> UpdatePerspectiveAsync(UpdatePerspectiveParams body) => Backend.Call(true, (b, u) => b.SavePerspective(u, body.Id, body.CustomPerspective));
        public Task<ResponseModel> DeletePerspectiveAsync(DeletePerspectiveParams body) => Backend.Call(true, (b, u) => b.DeletePerspective(u, body.PerspectiveId));
    }

    public interface IPushNotificationTokenApi
    {
        Task<ResponseModel> PostFCMTokenAsync(TokenParams body);
        Task<ResponseModel> RemoveFCMTokenAsync(TokenParams body);
    }

    public class PushNotificationTokenApi : IPushNotificationTokenApi
    {
        public Task<ResponseModel> PostFCMTokenAsync(TokenParams body) => Backend.Call(true, (b, u) => b.PushToken(u, body.Token, true));
        public Task<ResponseModel> RemoveFCMTokenAsync(TokenParams body) => Backend.Call(true, (b, u) => b.PushToken(u, body.Token, false));
    }
}
