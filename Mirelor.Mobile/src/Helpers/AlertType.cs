/*
 * Alert kinds by handling state: not assigned, assigned or solved.
 */
namespace Mirelor.Mobile.Helpers
{
    public enum AlertType
    {
        NotAssigned, Assigned, Solved
    }
}
