/*
 * Platform contract to show a progress loader with an optional title, and hide it.
 */
namespace Mirelor.Mobile.DependencyServices
{
    public interface IProgressLoader
    {
        void Show(string title = "");
        void Hide();
    }
}
