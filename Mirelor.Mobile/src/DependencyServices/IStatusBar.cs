using Xamarin.Forms;

namespace Mirelor.Mobile.DependencyServices
{
    /// <summary>
    /// Platform hook that colours, hides or shows the system status bar.
    /// </summary>
    public interface IStatusBar
    {
        void SetStatusBarColor(Color color);
        void HideStatusBar();
        void ShowStatusBar();
    }
}
