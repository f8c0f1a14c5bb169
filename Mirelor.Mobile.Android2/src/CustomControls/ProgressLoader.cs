/*
 * Shows and hides a single modal spinner dialog behind the shared IProgressLoader interface, and
 * moves both calls onto the main thread. The dialog is created once, from the Forms context, when
 * the loader is constructed, and each Show reuses it.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Mirelor.Mobile.DependencyServices;
using Xamarin.Forms;
using Mirelor.Mobile.Android2.CustomControls;
using Mirelor.Mobile.Helpers;

namespace Mirelor.Mobile.Android2.CustomControls
{
    public class ProgressLoader : IProgressLoader
    {

        ProgressDialog progress = new ProgressDialog(Forms.Context);
        public void Show(string title = "")
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    progress.SetProgressStyle(ProgressDialogStyle.Spinner);
                    progress.Indeterminate = true;
                    // Not cancelable, so the back key does not close it; Hide is what dismisses
                    // it.
                    progress.SetCancelable(false);
                    progress.SetMessage(GlobalConstants.LoadingMessage);
                    progress.Show();
                }
                catch (Exception ex)
                {
                    // Any failure while configuring or showing the dialog is logged and goes no
                    // further.
                    ErrorHelper.Write(ex);
                }
            });
        }

        public void Hide()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                progress.Dismiss();
            });
        }
    }
}
