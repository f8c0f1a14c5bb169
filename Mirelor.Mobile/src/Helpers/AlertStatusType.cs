/*
 * Alert status values: open, assigned or closed, in declared order.
 */
namespace Mirelor.Mobile.Helpers
{
    public enum AlertStatusType
    {
        Open,
        Assigned,
        Closed
    }
}
