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
        public LoginParams() { }
        public LoginParams(string email, string password) { Email = email; Password = password; }
        [JsonProperty("email")] public string Email { get; set; }
        [JsonProperty("password")] public string Password { get; set; }
    }

    public class ForgotParams
    {
        public ForgotParams() { }
        public ForgotParams(string email) { Email = email; }
        [JsonProperty("email")] public string Email { get; set; }
    }

    public class UpdatePasswordParams
    {
        public UpdatePasswordParams() { }
        public UpdatePasswordParams(string currentPassword, string newPassword) { CurrentPassword = currentPassword; NewPassword = newPassword; }
        [JsonProperty("currentPassword")] public string CurrentPassword { get; set; }
        [JsonProperty("newPassword")] public string NewPassword { get; set; }
    }

    public class GetPushNotificationParams
    {
        public GetPushNotificationParams() { }
        public GetPushNotificationParams(bool isNotifyMe) { IsNotifyMe = isNotifyMe; }
        [JsonProperty("isNotifyMe")] public bool IsNotifyMe { get; set; }
    }

    public class PostProfilePicture
    {
        public PostProfilePicture() { }
        public PostProfilePicture(string image) { Image = image; }
        [JsonProperty("image")] public string Image { get; set; }
    }

    public class SSOLoginParams
    {
        public SSOLoginParams() { }
        public SSOLoginParams(List<string> businessPhones, string displayName, string givenName, string jobTitle, string mail,
            string mobilePhone, string surname, string officeLocation, string id, string userPrincipalName)
        {
            BusinessPhones = businessPhones; DisplayName = displayName; GivenName = givenName; JobTitle = jobTitle; Mail = mail;
            MobilePhone = mobilePhone; Surname = surname; OfficeLocation = officeLocation; Id = id; UserPrincipalName = userPrincipalName;
        }
        [JsonProperty("businessPhones")] public List<string> BusinessPhones { get; set; }
        [JsonProperty("displayName")] public string DisplayName { get; set; }
        [JsonProperty("givenName")] public string GivenName { get; set; }
        [JsonProperty("jobTitle")] public string JobTitle { get; set; }
        [JsonProperty("mail")] public string Mail { get; set; }
        [JsonProperty("mobilePhone")] public string MobilePhone { get; set; }
        [JsonProperty("surname")] public string Surname { get; set; }
        [JsonProperty("officeLocation")] public string OfficeLocation { get; set; }
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("userPrincipalName")] public string UserPrincipalName { get; set; }
    }

    public class AssignParams
    {
        public AssignParams() { }
        public AssignParams(string userId, string alertId) { UserId = userId; AlertId = alertId; }
        [JsonProperty("userId")] public string UserId { get; set; }
        [JsonProperty("alertId")] public string AlertId { get; set; }
    }

    public class UnAssignParams
    {
        public UnAssignParams() { }
        public UnAssignParams(string alertId) { AlertId = alertId; }
        [JsonProperty("alertId")] public string AlertId { get; set; }
    }

    public class CommentParams
    {
        public CommentParams() { }
        public CommentParams(string alertId, string comment) { AlertId = alertId; Comment = comment; }
        [JsonProperty("alertId")] public string AlertId { get; set; }
        [JsonProperty("comment")] public string Comment { get; set; }
    }

    public class UpdateCommentParams
    {
        public UpdateCommentParams() { }
        public UpdateCommentParams(string commentId, string comment) { CommentId = commentId; Comment = comment; }
        [JsonProperty("commentId")] public string CommentId { get; set; }
        [JsonProperty("comment")] public string Comment { get; set; }
    }

    public class DeleteCommentParams
    {
        public DeleteCommentParams() { }
        public DeleteCommentParams(string commentId) { CommentId = commentId; }
        [JsonProperty("commentId")] public string CommentId { get; set; }
    }

    public class DeleteNotification
    {
        public DeleteNotification() { }
        public DeleteNotification(string notificationId) { NotificationId = notificationId; }
        [JsonProperty("notificationId")] public string NotificationId { get; set; }
    }

    public class PerspectiveParamsCustomPerspectivePerspectiveData
    {
        public PerspectiveParamsCustomPerspectivePerspectiveData() { }
        public PerspectiveParamsCustomPerspectivePerspectiveData(string perspectiveType, string id, List<string> instanceId)
        {
            PerspectiveType = perspectiveType; Id = id; InstanceId = instanceId;
        }
        [JsonProperty("perspectiveType")] public string PerspectiveType { get; set; }
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("instanceId")] public List<string> InstanceId { get; set; }
    }

    public class PerspectiveParamsCustomPerspective
    {
        public PerspectiveParamsCustomPerspective() { }
        public PerspectiveParamsCustomPerspective(string name, List<PerspectiveParamsCustomPerspectivePerspectiveData> perspectiveData)
        {
            Name = name; PerspectiveData = perspectiveData;
        }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("perspectiveData")] public List<PerspectiveParamsCustomPerspectivePerspectiveData> PerspectiveData { get; set; }
    }

    public class PerspectiveParams
    {
        public PerspectiveParams() { }
        public PerspectiveParams(PerspectiveParamsCustomPerspective customPerspective) { CustomPerspective = customPerspective; }
        [JsonProperty("customPerspective")] public PerspectiveParamsCustomPerspective CustomPerspective { get; set; }
    }

    public class UpdatePerspectiveParams
    {
        public UpdatePerspectiveParams() { }
        public UpdatePerspectiveParams(string id, PerspectiveParamsCustomPerspective customPerspective) { Id = id; CustomPerspective = customPerspective; }
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("customPerspective")] public PerspectiveParamsCustomPerspective CustomPerspective { get; set; }
    }

    public class DeletePerspectiveParams
    {
        public DeletePerspectiveParams() { }
        public DeletePerspectiveParams(string perspectiveId) { PerspectiveId = perspectiveId; }
        [JsonProperty("perspectiveId")] public string PerspectiveId { get; set; }
    }

    public class TokenParams
    {
        public TokenParams() { }
        public TokenParams(string token) { Token = token; }
        [JsonProperty("token")] public string Token { get; set; }
    }
}
