/*
 * Two-way choice between an assigned and an unassigned alert.
 */
namespace Mirelor.Mobile.Helpers
{
    public enum AssignAlertType
    {
        Assigned,
        UnAssigned
    }
}
