/*
 * Scope for loading issues: all, by customer or by perspective.
 */
namespace Mirelor.Mobile.Helpers
{
    public enum LoadIssueDataType
    {
        All, Customer, Perspective
    }
}
