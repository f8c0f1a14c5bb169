/*
 * Handles Firebase Cloud Messaging on Android through two nested services. The registration
 * service runs when the instance ID token is refreshed: it saves the token in GlobalConstants,
 * passes it to the shared PushNotificationTokenService, and asks the main activity to create a
 * notification channel. The messaging service turns each incoming message, or any intent with
 * extras that it repacks into one, into a system notification. Tapping that notification opens
 * MainActivity with the message serialized as JSON in the intent extras.
 */
using System;

namespace Mirelor.Mobile.Android2.Helpers
{
    using Firebase.Iid;
    using Firebase.Messaging;
    using Android.App;
    using Android.Content;
    using ViewModels.Base;
    using Services;
    using Mirelor.Mobile.Helpers;

    public class FCMHelper
    {
        readonly string CHANNEL_ID = "my_notification_channel";
        readonly int NOTIFICATION_ID = 100;

        /// <summary>
        /// Exported so that the Firebase component can deliver INSTANCE_ID_EVENT intents to it.
        /// </summary>
        [Service(Exported = true), IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
        public class FirebaseRegistrationService : FirebaseInstanceIdService
        {
            const string TAG = "FirebaseRegistrationService";
            bool fcmTokenRegistered = false;
            // Declared async void because the override cannot return a task, so exceptions from
            // the awaited call are not caught here.
            public async override void OnTokenRefresh()
            {

                var refreshedToken = Firebase.Iid.FirebaseInstanceId.Instance.Token;
                GlobalConstants.FCMToken = refreshedToken;
                // Resolves the service from the container held by ViewModelLocator, so that
                // container must already be built when the token refreshes.
                var pushService = ViewModelLocator._container.Resolve<PushNotificationTokenService>();
                await pushService.StoreFCMToken(refreshedToken);
                // MainActivity.context is a static reference, and this call needs it to be set.
                MainActivity.context.CreateNotificationChannel();

            }
        }

        /// <summary>
        /// Not exported, so other apps cannot start this service directly.
        /// </summary>
        [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
        public class FirebaseNotificationService : FirebaseMessagingService
        {
            const string TAG = "FirebaseNotificationService";
            public const string CHANNEL_ID = "MY_CHANNEL_ID";
            Context context;

            public override void OnMessageReceived(RemoteMessage message)
            {
                Android.Util.Log.Debug(FirebaseNotificationService.TAG, "From: " + message.From);

                base.OnMessageReceived(message);
                try
                {

                    var notificationManager = (NotificationManager)GetSystemService(NotificationService);
                    Notification notification = null;
                    // Only the data payload keys id, title, body and alertId are read. A missing
                    // key leaves that property at its default.
                    NotificationMessage notificationMessage = new NotificationMessage();

                    if (message.Data.TryGetValue("id", out var id))
                    {
                        notificationMessage.UniqueID = id;
                    }

                    if (message.Data.TryGetValue("title", out var title))
                    {
                        notificationMessage.Title = title;
                    }

                    if (message.Data.TryGetValue("body", out var body))
                    {
                        notificationMessage.Message = body;
                    }

                    if (message.Data.TryGetValue("alertId", out string alertId))
                    {
                        notificationMessage.AlertID = alertId;
                    }

                    Intent intent = new Intent(this, typeof(MainActivity));
                    TaskStackBuilder taskStackBuilder = TaskStackBuilder.Create(this);
                    taskStackBuilder.AddNextIntentWithParentStack(intent);
                    // The MAIN action and LAUNCHER category make the intent match the app's launch
                    // entry.
                    intent.SetAction("android.intent.action.MAIN");

                    intent.AddCategory("android.intent.category.LAUNCHER");
                    intent.PutExtra("isFromNotification", true);
                    // MainActivity can tell a notification tap by isFromNotification and read the
                    // message back from the JSON under data.
                    intent.PutExtra("data", Newtonsoft.Json.JsonConvert.SerializeObject(notificationMessage));


                    // A random ID gives each message its own notification instead of replacing the
                    // previous one, and its own pending intent, which keeps this message's data.
                    var notificationId = new Random().Next();

                    PendingIntent pendingIntent;
                    // From Android 12 a PendingIntent must state its mutability, so Immutable is
                    // used there. Each notification uses its ID as the request code.
                    if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S)
                    {
                        pendingIntent = PendingIntent.GetActivity(this, notificationId, intent, PendingIntentFlags.Immutable);
                    }
                    else
                    {
                        // Below Android 12, UpdateCurrent replaces the extras of a matching
                        // pending intent; the per-notification request code keeps matches rare.
                        pendingIntent = PendingIntent.GetActivity(this, notificationId, intent, PendingIntentFlags.UpdateCurrent);

                    }
                    // The big-text style is used only on the Android 8 branch, which sets no
                    // separate content text, so the body appears when the notification is
                    // expanded.
                    Notification.BigTextStyle bigTextStyle = new Notification.BigTextStyle();
                    bigTextStyle.BigText(notificationMessage.Message);
                    if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
                    {
                        // From Android 8 a notification needs a channel. Creating a channel with
                        // an existing ID does not add a duplicate, so this can run for every
                        // message.
                        NotificationChannel notificationChannel = new NotificationChannel("general_id", "General", NotificationImportance.Default);
                        notificationManager.CreateNotificationChannel(notificationChannel);

                        notification = new Notification.Builder(this)
                                      .SetContentTitle(notificationMessage.Title)
                                      .SetSmallIcon(Resource.Drawable.icon)
                                      .SetContentIntent(pendingIntent)
                                      .SetChannelId("general_id")
                                      .SetStyle(bigTextStyle)
                                      .SetAutoCancel(true)
                                      .Build();
                    }
                    else
                    {
                        // Older versions have no channels, so the compat builder is used instead,
                        // with the body as plain content text.
                        notification = new AndroidX.Core.App.NotificationCompat.Builder(this)
                                              .SetContentTitle(notificationMessage.Title)
                                              .SetContentText(notificationMessage.Message)
                                              .SetSmallIcon(Resource.Drawable.icon)
                                              .SetContentIntent(pendingIntent)
                                              .SetAutoCancel(true)
                                              .Build();
                    }
                    notificationManager.Notify(notificationId, notification);
                }
                catch (Exception ex)
                {
                    // Any failure while building or posting the notification is logged, and that
                    // message is dropped.
                    ErrorHelper.Write(ex);
                }
            }
            // Overridden so that every intent carrying extras is rebuilt into a RemoteMessage and
            // routed through OnMessageReceived, instead of through the library's own handling.
            public override void HandleIntent(Intent intent)
            {
                try
                {
                    if (intent.Extras != null)
                    {
                        var builder = new RemoteMessage.Builder("MyFirebaseMessagingService");
                        foreach (string key in intent.Extras.KeySet())
                        {
                            // Each extra is stored as its string form. An extra whose value is
                            // null makes ToString throw, and then the whole intent is logged and
                            // skipped.
                            builder.AddData(key, intent.Extras.Get(key).ToString());
                        }
                        this.OnMessageReceived(builder.Build());
                    }
                    else
                    {
                        // Intents without extras fall back to the library's default handling.
                        base.HandleIntent(intent);
                    }
                }
                catch (Exception ex)
                {
                    ErrorHelper.Write(ex);
                }
            }
        }
    }
}
