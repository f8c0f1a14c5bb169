/*
 * Platform contract with a single operation that closes the app.
 */
namespace Mirelor.Mobile.DependencyServices
{
    public interface IAndroidServices
    {
        void CloseApp();
    }
}
