/*
 * Ends the app at once by killing the current process, found by its own process ID, rather than by
 * finishing its activities.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Mirelor.Mobile.DependencyServices;
using Mirelor.Mobile.Android2.DependencyServices;

namespace Mirelor.Mobile.Android2.DependencyServices
{
    public class AndroidServices : IAndroidServices
    {
        public void CloseApp()
        {
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }
    }
}
