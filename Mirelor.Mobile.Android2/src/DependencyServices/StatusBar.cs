/*
 * Changes the status bar of the current Forms activity. On Lollipop and later it can set the bar's
 * colour, and it hides or shows the bar by toggling the Fullscreen window flag. HideStatusBar
 * saves the other window flags in a field, and ShowStatusBar writes them back, so Show restores
 * the flags as they were at the last Hide.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Mirelor.Mobile.DependencyServices;
using Mirelor.Mobile.Android2.DependencyServices;
using Xamarin.Forms;
using Android.Graphics;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(StatusBar))]

namespace Mirelor.Mobile.Android2.DependencyServices
{
    public class StatusBar : IStatusBar
    {
        /// <summary>
        /// Window flags without Fullscreen, as saved by the last HideStatusBar call.
        /// </summary>
        WindowManagerFlags _originalFlags;
        public void SetStatusBarColor(Xamarin.Forms.Color color)
        {
            // Forms.Context is cast to Activity because the window is needed, so the context must
            // be an activity.
            var activity = (Activity)Forms.Context;

            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
            {
                // DrawsSystemBarBackgrounds has to be set for the window to paint the status bar
                // colour itself.
                activity.Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                activity.Window.SetStatusBarColor(color.ToAndroid());
            }
        }



        /// <summary>
        /// Saves the current flags, without Fullscreen, before adding Fullscreen so ShowStatusBar
        /// can put them back, however often this is called.
        /// </summary>
        public void HideStatusBar()
        {
            var activity = (Activity)Forms.Context;

            var attributes = activity.Window.Attributes;
            _originalFlags = attributes.Flags & ~WindowManagerFlags.Fullscreen;
            attributes.Flags |= WindowManagerFlags.Fullscreen;
            activity.Window.Attributes = attributes;
        }

        public void ShowStatusBar()
        {
            var activity = (Activity)Forms.Context;
            var attributes = (activity).Window.Attributes;
            // The saved value is assigned whole, which drops Fullscreen along with any flags added
            // since the last Hide.
            attributes.Flags = _originalFlags;
            activity.Window.Attributes = attributes;
        }
    }
}
