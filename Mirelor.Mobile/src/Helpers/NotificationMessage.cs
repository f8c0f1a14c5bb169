/*
 * A plain data holder for one notification's unique identifier, title, message text and alert
 * identifier.
 */
namespace Mirelor.Mobile.Helpers
{
    public class NotificationMessage
    {
        public string UniqueID { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string AlertID { get; set; }
    }
}
