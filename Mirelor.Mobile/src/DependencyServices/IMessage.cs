/*
 * Platform contract that shows a message as a long or short alert.
 */
namespace Mirelor.Mobile.DependencyServices
{
    public interface IMessage
    {
        void LongAlert(string message);
        void ShortAlert(string message);
    }
}
