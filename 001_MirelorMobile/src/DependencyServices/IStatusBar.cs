namespace Mirelor.Mobile.DependencyServices
{
    /// <summary>
    /// Platform hook that hides or shows the system status bar.
    /// </summary>
    public interface IStatusBar
    {
        void HideStatusBar();
        void ShowStatusBar();
    }
}
