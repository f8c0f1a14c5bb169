using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Util;
using Mirelor.Mobile.Android2;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mirelor.Mobile.Tests
{
    /// <summary>
    /// The app on the stand-in device, as a user has it: a fresh storage folder (HOME), the
    /// backend started from its seed, and the app launched through MainActivity like the launcher
    /// does. Launching again is a new process of the app on the same storage.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        static readonly TimeSpan Patience = TimeSpan.FromSeconds(20);
        public string Storage { get; } = Path.Combine(Path.GetTempPath(), "mirelor-phone-" + Guid.NewGuid().ToString("N"));

        public Phone()
        {
            Directory.CreateDirectory(Storage);
            Environment.SetEnvironmentVariable("HOME", Storage);
            IO.Swagger.Backend.Load(null);
            IO.Swagger.Client.Configuration.Default.DefaultHeader.Clear();
            Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet;
            foreach (var dialog in Dialogs.Shown)
                dialog.Tap(null);
        }

        /// <summary>Starts the app as the launcher does and returns the first page it shows.</summary>
        public string Launch(Android.Content.Intent intent = null)
        {
            // A new process of the app: its static state starts over.
            typeof(Mirelor.Mobile.ViewModels.Base.ViewModelLocator).TypeInitializer.Invoke(null, null);
            typeof(Mirelor.Mobile.Helpers.GlobalConstants).TypeInitializer.Invoke(null, null);
            OnMain(Log.Clear);
            Launcher.Launch(typeof(MainActivity), intent);
            return WaitFor(() => Log.Entries.FirstOrDefault(e => e.Tag == "Page")?.Message);
        }

        public string DatabasePath => Path.Combine(Storage, "Documents", "Mirelor.db3");

        public Page CurrentPage => OnMain(() => Xamarin.Forms.Application.Current.MainPage is NavigationPage nav ? nav.CurrentPage : Xamarin.Forms.Application.Current.MainPage);

        public T OnMain<T>(Func<T> work)
        {
            if (Looper.MainLooper.IsCurrentThread)
                return work();
            var done = new TaskCompletionSource<T>();
            Looper.MainLooper.Post(() =>
            {
                try { done.SetResult(work()); }
                catch (Exception e) { done.SetException(e); }
            });
            Assert.True(done.Task.Wait(Patience), "the main looper did not answer");
            return done.Task.Result;
        }

        public void OnMain(Action work) => OnMain(() => { work(); return 0; });

        /// <summary>Waits until the value, read on the main looper, is there (not null or false).</summary>
        public T WaitFor<T>(Func<T> value, string what = null)
        {
            var until = DateTime.UtcNow + Patience;
            while (true)
            {
                var current = OnMain(value);
                if (current != null && !(current is bool b && !b))
                    return current;
                Assert.True(DateTime.UtcNow < until, "waited in vain for " + (what ?? "the app") + "; log:\n" + string.Join("\n", Log.Entries));
                Thread.Sleep(50);
            }
        }

        public Dialog WaitForDialog() => WaitFor(() => Dialogs.Shown.FirstOrDefault(), "a dialog");

        public string WaitForToast(string text) => WaitFor(() => Log.Entries.FirstOrDefault(e => e.Tag == "Toast" && e.Message == text)?.Message, "toast " + text);

        public TPage WaitForPage<TPage>() where TPage : Page => WaitFor(() => CurrentPage as TPage, typeof(TPage).Name);

        /// <summary>Fatal errors in the device log: none may happen.</summary>
        public void AssertNoCrash() =>
            Assert.DoesNotContain(Log.Entries, e => e.Tag == "AndroidRuntime");

        public void Dispose()
        {
            foreach (var dialog in Dialogs.Shown)
                dialog.Tap(null);
        }
    }
}
