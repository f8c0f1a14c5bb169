/*
 * Tabs in declared order: perspective, issues, notifications and user.
 */
namespace Mirelor.Mobile.Helpers
{
    public enum TabType
    {
        Perspective, Issues, Notifications, User
    }
}
