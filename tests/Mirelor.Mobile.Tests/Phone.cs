using System;
using System.IO;
using System.Collections.Generic;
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
            Settle();
            Directory.CreateDirectory(Storage);
            Environment.SetEnvironmentVariable("HOME", Storage);
            IO.Swagger.Backend.Load(null);
            IO.Swagger.Client.Configuration.Default.DefaultHeader.Clear();
            Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet;
            NotificationManager.Instance.Clear();
            foreach (var dialog in Dialogs.Shown)
                dialog.Tap(null);
        }

        /// <summary>Starts the app as the launcher does and returns the first page it shows.</summary>
        public string Launch(Android.Content.Intent intent = null)
        {
            // A new process of the app: its static state starts over.
            Restart(typeof(Mirelor.Mobile.ViewModels.Base.ViewModelLocator));
            Restart(typeof(Mirelor.Mobile.Helpers.GlobalConstants));
            OnMain(Log.Clear);
            Launcher.Launch(typeof(MainActivity), intent);
            var first = WaitFor(() => Log.Entries.FirstOrDefault(e => e.Tag == "Page")?.Message);
            // The app creates its tables in the background as it starts; a user is not that quick.
            WaitFor(() => TableExists("User"), "the app's tables");
            return first;
        }

        /// <summary>Gives what the last app left running (background loads, their callbacks on
        /// the main looper) time to finish.</summary>
        internal void Settle()
        {
            OnMain(() => { });
            Thread.Sleep(400);
            OnMain(() => { });
        }

        /// <summary>Runs the type's static constructor again, as a new process would.</summary>
        static void Restart(Type type)
        {
            var rerun = new System.Reflection.Emit.DynamicMethod("Restart" + type.Name, null, Type.EmptyTypes, type.Module, true);
            var il = rerun.GetILGenerator();
            il.Emit(System.Reflection.Emit.OpCodes.Call, type.TypeInitializer);
            il.Emit(System.Reflection.Emit.OpCodes.Ret);
            rerun.Invoke(null, null);
        }

        bool TableExists(string table)
        {
            if (!File.Exists(DatabasePath))
                return false;
            using (var db = new SQLite.SQLiteConnection(DatabasePath))
                return db.ExecuteScalar<int>("select count(*) from sqlite_master where type = 'table' and name = ?", table) == 1;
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

        /// <summary>The first element of this type under root (by its logical children) that fits.</summary>
        public static T Find<T>(Element root, Func<T, bool> fits = null) where T : Element
        {
            if (root is T match && (fits == null || fits(match)))
                return match;
            foreach (var child in ((IElementController)root).LogicalChildren)
            {
                var found = Find(child, fits);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>A user's tap on a view: its tap gesture recognizers fire.</summary>
        public void Tap(View view) => OnMain(() =>
        {
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                typeof(TapGestureRecognizer).GetMethod("SendTapped", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)
                    .Invoke(tap, new object[] { view });
        });

        /// <summary>The cells of a list as its platform list shows them (group by group).</summary>
        public IList<Cell> Cells(ListView list) => OnMain(() =>
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            return list.IsGroupingEnabled
                ? Enumerable.Range(0, items.Count).SelectMany(g => items.GetGroup(g).Cast<Cell>()).ToList()
                : items.Cast<Cell>().ToList();
        });

        /// <summary>A user's tap on the row that shows the first item that fits, as the list shows it
        /// at that moment (waiting until it shows one).</summary>
        public void TapRow<TItem>(ListView list, Func<TItem, bool> fits) => WaitFor(() =>
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (!list.IsGroupingEnabled)
            {
                var index = (list.ItemsSource as IEnumerable<TItem>)?.ToList().FindIndex(i => fits(i)) ?? -1;
                if (index >= 0)
                    list.NotifyRowTapped(index, null);
                return index >= 0;
            }
            for (int g = 0; g < items.Count; g++)
            {
                var index = items.GetGroup(g).ListProxy.Cast<object>().ToList().FindIndex(i => i is TItem item && fits(item));
                if (index >= 0)
                {
                    list.NotifyRowTapped(g, index, null);
                    return true;
                }
            }
            return false;
        }, "a row to tap");

        /// <summary>Every element of this type under root.</summary>
        public static IEnumerable<T> FindAll<T>(Element root) where T : Element =>
            (root is T match ? new[] { match } : Enumerable.Empty<T>())
                .Concat(((IElementController)root).LogicalChildren.SelectMany(FindAll<T>));

        /// <summary>Waits for a dialog with this message and taps one of its buttons.</summary>
        public void Answer(string message, string button)
        {
            var dialog = WaitFor(() => Dialogs.Shown.FirstOrDefault(d => d.Message == message), "the dialog " + message);
            OnMain(() => dialog.Tap(button));
        }

        /// <summary>Fatal errors in the device log: none may happen.</summary>
        public void AssertNoCrash() =>
            Assert.DoesNotContain(Log.Entries, e => e.Tag == "AndroidRuntime");

        public void Dispose()
        {
            foreach (var dialog in Dialogs.Shown)
                dialog.Tap(null);
            Settle();
            Directory.Delete(Storage, true);
        }
    }
}
