// Stand-in for the generated IO.Swagger models: the request models the app's services build,
// and the response every call returns, serialised as { data, error, isSuccess }.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IO.Swagger.Model
{
    public class ErrorModel
    {
        [JsonProperty("error")] public string Error { get; set; }
        [JsonProperty("errorDescription")] public string ErrorDescription { get; set; }
    }

    public class ResponseModel
    {
        [JsonProperty("data")] public JToken Data { get; set; }
        [JsonProperty("error")] public ErrorModel Error { get; set; }
        [JsonProperty("isSuccess")] public bool IsSuccess { get; set; }
        public string ToJson() => JsonConvert.SerializeObject(this);
    }

    public class LoginParams
    {
        public LoginParams(string email, string password) { Email = email; Password = password; }
        public string Email { get; set; }
        public string Password { get; set; }
    }

    public class ForgotParams
    {
        public ForgotParams(string email) { Email = email; }
        public string Email { get; set; }
    }

    public class UpdatePasswordParams
    {
        public UpdatePasswordParams(string currentPassword, string newPassword) { CurrentPassword = currentPassword; NewPassword = newPassword; }
        public string CurrentPassword { get; set; }
        public string NewPassword { get; set; }
    }

    public class GetPushNotificationParams
    {
        public GetPushNotificationParams(bool isNotifyMe) { IsNotifyMe = isNotifyMe; }
        public bool IsNotifyMe { get; set; }
    }

    public class PostProfilePicture
    {
        public PostProfilePicture(string image) { Image = image; }
        public string Image { get; set; }
    }

    public class SSOLoginParams
    {
        public SSOLoginParams(List<string> businessPhones, string displayName, string givenName, string jobTitle, string mail,
            string mobilePhone, string surname, string officeLocation, string id, string userPrincipalName)
        {
            BusinessPhones = businessPhones; DisplayName = displayName; GivenName = givenName; JobTitle = jobTitle; Mail = mail;
            MobilePhone = mobilePhone; Surname = surname; OfficeLocation = officeLocation; Id = id; UserPrincipalName = userPrincipalName;
        }
        public List<string> BusinessPhones { get; set; }
        public string DisplayName { get; set; }
        public string GivenName { get; set; }
        public string JobTitle { get; set; }
        public string Mail { get; set; }
        public string MobilePhone { get; set; }
        public string Surname { get; set; }
        public string OfficeLocation { get; set; }
        public string Id { get; set; }
        public string UserPrincipalName { get; set; }
    }

    public class AssignParams
    {
        public AssignParams(string userId, string alertId) { UserId = userId; AlertId = alertId; }
        public string UserId { get; set; }
        public string AlertId { get; set; }
    }

    public class UnAssignParams
    {
        public UnAssignParams(string alertId) { AlertId = alertId; }
        public string AlertId { get; set; }
    }

    public class CommentParams
    {
        public CommentParams(string alertId, string comment) { AlertId = alertId; Comment = comment; }
        public string AlertId { get; set; }
        public string Comment { get; set; }
    }

    public class UpdateCommentParams
    {
        public UpdateCommentParams(string commentId, string comment) { CommentId = commentId; Comment = comment; }
        public string CommentId { get; set; }
        public string Comment { get; set; }
    }

    public class DeleteCommentParams
    {
        public DeleteCommentParams(string commentId) { CommentId = commentId; }
        public string CommentId { get; set; }
    }

    public class DeleteNotification
    {
        public DeleteNotification(string notificationId) { NotificationId = notificationId; }
        public string NotificationId { get; set; }
    }

    public class PerspectiveParamsCustomPerspectivePerspectiveData
    {
        public PerspectiveParamsCustomPerspectivePerspectiveData(string perspectiveType, string id, List<string> instanceId)
        {
            PerspectiveType = perspectiveType; Id = id; InstanceId = instanceId;
        }
        public string PerspectiveType { get; set; }
        public string Id { get; set; }
        public List<string> InstanceId { get; set; }
    }

    public class PerspectiveParamsCustomPerspective
    {
        public PerspectiveParamsCustomPerspective(string name, List<PerspectiveParamsCustomPerspectivePerspectiveData> perspectiveData)
        {
            Name = name; PerspectiveData = perspectiveData;
        }
        public string Name { get; set; }
        public List<PerspectiveParamsCustomPerspectivePerspectiveData> PerspectiveData { get; set; }
    }

    public class PerspectiveParams
    {
        public PerspectiveParams(PerspectiveParamsCustomPerspective customPerspective) { CustomPerspective = customPerspective; }
        public PerspectiveParamsCustomPerspective CustomPerspective { get; set; }
    }

    public class UpdatePerspectiveParams
    {
        public UpdatePerspectiveParams(string id, PerspectiveParamsCustomPerspective customPerspective) { Id = id; CustomPerspective = customPerspective; }
        public string Id { get; set; }
        public PerspectiveParamsCustomPerspective CustomPerspective { get; set; }
    }

    public class DeletePerspectiveParams
    {
        public DeletePerspectiveParams(string perspectiveId) { PerspectiveId = perspectiveId; }
        public string PerspectiveId { get; set; }
    }

    public class TokenParams
    {
        public TokenParams(string token) { Token = token; }
        public string Token { get; set; }
    }
}
