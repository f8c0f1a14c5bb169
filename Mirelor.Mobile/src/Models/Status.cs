/*
 * Status values not assigned, open and closed, numbered 0 to 2.
 */
namespace Mirelor.Mobile.Models
{
    public enum Status
    {
        NotAssigned, Open, Close
    };
}
