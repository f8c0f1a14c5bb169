/*
 * Platform contract that asks for notification permission asynchronously, returning a bool.
 */
using System.Threading.Tasks;

namespace Mirelor.Mobile.DependencyServices
{
    public interface INotificationPermission
    {
        Task<bool> AskForPermission();
    }
}
