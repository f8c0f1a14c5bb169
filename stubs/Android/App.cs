// Stand-in for Mono.Android's Android.Content and Android.App members the app uses, and for the
// device around them: the main looper, the launcher and the notification shade.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.OS;

namespace Android.Content
{
    public class Resources
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }

    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public Resources Resources { get; } = new Resources();

        /// <summary>
        /// Any name but the notification service gives null in this stub, while Android returns a
        /// system service for each name it defines.
        /// </summary>
        public object GetSystemService(string name) =>
            name == NotificationService ? Android.App.NotificationManager.Instance : null;
    }

    public class Intent : Java.Lang.Object
    {
        public Intent() { }
        public Intent(Context packageContext, Type type) { Component = type; }
        public Type Component { get; set; }
        public string Action { get; private set; }
        public Bundle Extras { get; private set; }

        public Intent SetAction(string action) { Action = action; return this; }
        /// <summary>
        /// The category is dropped here, unlike Android, which adds it to the intent.
        /// </summary>
        public Intent AddCategory(string category) => this;
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, string value) => Put(name, value);
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras?.Get(name) is bool b ? b : defaultValue;
        public string GetStringExtra(string name) => Extras?.GetString(name);

        Intent Put(string name, object value)
        {
            (Extras ?? (Extras = new Bundle())).Put(name, value);
            return this;
        }
    }
}

namespace Android.OS
{
    /// <summary>The main looper: one thread that runs what is posted to it, in order, with a
    /// SynchronizationContext so awaits on it come back to it.</summary>
    public class Looper
    {
        public static Looper MainLooper { get; } = new Looper();

        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        Looper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        public void Post(Action action) => queue.Add(action);

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperContext(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // The exception is logged and the loop goes on, unlike Android, where an
                    // uncaught exception on the main thread ends the process.
                    Android.Util.Log.Error("AndroidRuntime", "FATAL EXCEPTION: main " + ex);
                }
            }
        }

        class LooperContext : SynchronizationContext
        {
            readonly Looper looper;
            public LooperContext(Looper looper) { this.looper = looper; }
            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (looper.IsCurrentThread) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    looper.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}

namespace Android.App
{
    using Android.Content;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity : Context
    {
        public Android.Views.Window Window { get; } = new Android.Views.Window();
        public Intent Intent { get; set; }
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        /// <summary>
        /// Back ends the whole app here, whereas Android's default acts only on this activity.
        /// </summary>
        public virtual void OnBackPressed() => Launcher.EndApp();
        internal void Create(Bundle state) => OnCreate(state);
        internal void Start() => OnStart();
    }

    public class Service : Context { }

    /// <summary>The stand-in device's launcher: starts an activity as Android does, on the main
    /// looper (OnCreate with the launch intent, then OnStart), and ends the app.</summary>
    public static class Launcher
    {
        public static Activity Current { get; private set; }
        public static bool Ended { get; private set; }
        public static event Action AppEnded;

        public static Activity Launch(Type activityType, Intent intent = null)
        {
            // The app's own folder on the device's storage (HOME), where its files go.
            Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
            var activity = (Activity)System.Activator.CreateInstance(activityType);
            activity.Intent = intent ?? new Intent(null, activityType).SetAction("android.intent.action.MAIN").AddCategory("android.intent.category.LAUNCHER");
            Ended = false;
            Current = activity;
            Looper.MainLooper.Post(() =>
            {
                activity.Create(null);
                activity.Start();
            });
            return activity;
        }

        /// <summary>The device's back button, on the activity in front.</summary>
        public static void PressBack() => Looper.MainLooper.Post(() => Current?.OnBackPressed());

        public static void EndApp()
        {
            Ended = true;
            Android.Util.Log.Info("ActivityManager", "Process ended");
            AppEnded?.Invoke();
        }
    }

    public enum ProgressDialogStyle { Spinner, Horizontal }

    /// <summary>
    /// Every member is empty, so nothing is shown, unlike Android's progress dialog.
    /// </summary>
    public class ProgressDialog : Java.Lang.Object
    {
        public ProgressDialog(Context context) { }
        public bool Indeterminate { get; set; }
        public void SetProgressStyle(ProgressDialogStyle style) { }
        public void SetCancelable(bool flag) { }
        public void SetMessage(string message) { }
        public void Show() { }
        public void Dismiss() { }
    }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// The name and importance are dropped here, while Android keeps both on the channel.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; }
        public string Id { get; }
    }

    /// <summary>The stand-in device's notification shade: keeps the channels and what was posted.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        public static NotificationManager Instance { get; } = new NotificationManager();
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        readonly Dictionary<int, Notification> posted = new Dictionary<int, Notification>();

        public IList<NotificationChannel> Channels { get { lock (channels) return channels.Values.ToList(); } }
        public IList<Notification> Posted { get { lock (posted) return posted.Values.ToList(); } }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // A known id leaves the first channel as it was, where Android would update its name.
            lock (channels)
                if (!channels.ContainsKey(channel.Id))
                    channels[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification)
        {
            notification.Id = id;
            // The notification is kept whatever its channel, unlike Android 8 and later, which
            // drops a notification on a channel that was never created.
            lock (posted) posted[id] = notification;
            Android.Util.Log.Info("Notification", notification.Title + ": " + notification.Text);
        }

        public void Cancel(int id) { lock (posted) posted.Remove(id); }

        /// <summary>The shade of a fresh install: no channels, nothing posted, no pending intents.</summary>
        public void Clear()
        {
            lock (channels) channels.Clear();
            lock (posted) posted.Clear();
            PendingIntent.Forget();
        }
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, UpdateCurrent = 0x08000000, Immutable = 0x04000000 }

    public class PendingIntent : Java.Lang.Object
    {
        static readonly Dictionary<(int, Type, string), PendingIntent> issued = new Dictionary<(int, Type, string), PendingIntent>();

        public Intent Intent { get; private set; }

        /// <summary>As the device does: under the same request code, an intent for the same activity
        /// and action (extras aside) gives back the pending intent issued before, which takes the new
        /// extras only with UpdateCurrent.</summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (issued)
            {
                // Categories and data are left out of the key and OneShot is ignored, while
                // Android matches those fields and lets a OneShot intent be sent only once.
                var key = (requestCode, intent.Component, intent.Action);
                if (!issued.TryGetValue(key, out var pending))
                    issued[key] = pending = new PendingIntent { Intent = intent };
                else if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
                    pending.Intent = intent;
                return pending;
            }
        }

        internal static void Forget() { lock (issued) issued.Clear(); }

        /// <summary>Starts the activity the intent names, as the launcher does.</summary>
        public void Send() => Launcher.Launch(Intent.Component, Intent);
    }

    public class TaskStackBuilder : Java.Lang.Object
    {
        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder();
        public TaskStackBuilder AddNextIntentWithParentStack(Intent intent) => this;
    }

    public class Notification : Java.Lang.Object
    {
        public int Id { get; internal set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public bool AutoCancel { get; set; }
        public PendingIntent ContentIntent { get; set; }

        /// <summary>A tap on the notification in the shade.</summary>
        public void Tap()
        {
            if (AutoCancel)
                NotificationManager.Instance.Cancel(Id);
            ContentIntent?.Send();
        }

        public class BigTextStyle : Java.Lang.Object
        {
            public string Text { get; private set; }
            public BigTextStyle BigText(string text) { Text = text; return this; }
        }

        public class Builder : Java.Lang.Object
        {
            protected readonly Notification notification = new Notification();
            public Builder(Context context) { }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            /// <summary>
            /// The icon is dropped, whereas Android refuses to post a notification without a small
            /// icon.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetChannelId(string channelId) => this;
            /// <summary>
            /// The big text replaces the content text here, while on Android the content text stays
            /// and the big text shows only when the notification is expanded.
            /// </summary>
            public Builder SetStyle(BigTextStyle style) { notification.Text = style.Text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Notification Build() => notification;
        }
    }
}

namespace AndroidX.Core.App
{
    using Android.App;
    using Android.Content;

    public class NotificationCompat
    {
        public class Builder : Notification.Builder
        {
            public Builder(Context context) : base(context) { }
            public new Builder SetContentTitle(string title) { base.SetContentTitle(title); return this; }
            public new Builder SetContentText(string text) { base.SetContentText(text); return this; }
            public new Builder SetSmallIcon(int icon) { base.SetSmallIcon(icon); return this; }
            public new Builder SetContentIntent(PendingIntent intent) { base.SetContentIntent(intent); return this; }
            public new Builder SetAutoCancel(bool autoCancel) { base.SetAutoCancel(autoCancel); return this; }
        }
    }
}
