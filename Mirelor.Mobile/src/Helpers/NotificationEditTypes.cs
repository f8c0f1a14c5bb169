/*
 * Choices when editing notifications: cancel the edit or clear all.
 */
namespace Mirelor.Mobile.Helpers
{
    public enum NotificationEditTypes
    {
        Cancel, ClearAll
    }
}
