// Stand-in for Firebase (Xamarin.Firebase.Iid and Xamarin.Firebase.Messaging): issues a token and
// delivers a message to the app's services that the manifest would name (found by their base type).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;

namespace Firebase.Iid
{
    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh() { }
    }

    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
        public string Token { get; private set; }

        /// <summary>Firebase issues a new token and tells the app's token services.</summary>
        public void RefreshToken()
        {
            Token = Guid.NewGuid().ToString("N");
            foreach (var service in Firebase.Messaging.FirebaseMessaging.Services<FirebaseInstanceIdService>())
                service.OnTokenRefresh();
        }
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public string From { get; private set; }
        public IDictionary<string, string> Data { get; } = new Dictionary<string, string>();

        public class Builder
        {
            readonly RemoteMessage message = new RemoteMessage();
            public Builder(string to) { message.From = to; }
            public Builder AddData(string key, string value) { message.Data[key] = value; return this; }
            public RemoteMessage Build() => message;
        }
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }

        public virtual void HandleIntent(Intent intent)
        {
            var builder = new RemoteMessage.Builder(intent.GetStringExtra("from"));
            if (intent.Extras != null)
                foreach (var key in intent.Extras.KeySet())
                    builder.AddData(key, intent.Extras.Get(key)?.ToString());
            OnMessageReceived(builder.Build());
        }
    }

    public static class FirebaseMessaging
    {
        /// <summary>
        /// A fresh instance of every matching service is made on each call, whereas Android reuses
        /// a running service.
        /// </summary>
        internal static IEnumerable<T> Services<T>() =>
            AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .Where(t => typeof(T).IsAssignableFrom(t) && t != typeof(T) && !t.IsAbstract)
                .Select(t => (T)Activator.CreateInstance(t))
                .ToList();

        /// <summary>Firebase delivers a data message: each service gets the intent with the data as extras.</summary>
        public static void Deliver(IDictionary<string, string> data)
        {
            foreach (var service in Services<FirebaseMessagingService>())
            {
                var intent = new Intent().SetAction("com.google.firebase.MESSAGING_EVENT");
                foreach (var pair in data)
                    intent.PutExtra(pair.Key, pair.Value);
                service.HandleIntent(intent);
            }
        }
    }
}
