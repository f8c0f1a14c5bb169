/*
 * Small reply shapes: a message, an image path, and a user profile with display, given and family
 * names, id and principal name.
 */
namespace Mirelor.Mobile.Models
{
    public class StringResponse
    {
        public string Message { get; set; }
    }

    public class GetImageResponse
    {
        public string Path { get; set; }
    }

    public class MSUserModel
    {
        public string DisplayName { get; set; }
        public string GivenName { get; set; }
        public string Id { get; set; }
        public string Surname { get; set; }
        public string UserPrincipalName { get; set; }
    }

}
