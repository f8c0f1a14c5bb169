// Stand-in for Mono.Android's Java.Lang, Android.Runtime, Android.OS and Android.Util members
// the app uses, for Xamarin.Essentials' Connectivity (the served package throws off a device),
// and for the device's network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose() => Dispose(true);
        protected virtual void Dispose(bool disposing) { }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { JellyBean = 16, Lollipop = 21, M = 23, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The stand-in device's Android version.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
        }
    }

    public static class Process
    {
        public static int MyPid() => System.Diagnostics.Process.GetCurrentProcess().Id;

        /// <summary>Ends the app on the stand-in device (the launcher is told; the host process stays).</summary>
        public static void KillProcess(int pid) => Android.App.Launcher.EndApp();
    }

    public class Bundle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void Put(string key, object value) => values[key] = value;
        public ICollection<string> KeySet() => values.Keys.ToList();
        public object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
        public string GetString(string key) => Get(key) as string;
    }
}

namespace Android.Util
{
    public class LogEntry
    {
        public char Level { get; set; }
        public string Tag { get; set; }
        public string Message { get; set; }
        public override string ToString() => $"{Level}/{Tag}: {Message}";
    }

    /// <summary>The stand-in device's log: kept in order, and told to whoever listens.</summary>
    public static class Log
    {
        static readonly List<LogEntry> entries = new List<LogEntry>();
        public static event Action<LogEntry> Logged;

        public static IList<LogEntry> Entries { get { lock (entries) return entries.ToList(); } }

        public static void Clear() { lock (entries) entries.Clear(); }

        static int Write(char level, string tag, string message)
        {
            var entry = new LogEntry { Level = level, Tag = tag, Message = message };
            lock (entries) entries.Add(entry);
            Logged?.Invoke(entry);
            return 0;
        }

        public static int Debug(string tag, string msg) => Write('D', tag, msg);
        public static int Info(string tag, string msg) => Write('I', tag, msg);
        public static int Error(string tag, string msg) => Write('E', tag, msg);
    }

    /// <summary>The stand-in device's screen: 1080 x 2340 pixels at 420 dpi.</summary>
    public class DisplayMetrics
    {
        public float Density { get; set; } = 2.625f;
        public int WidthPixels { get; } = 1080;
        public int HeightPixels { get; } = 2340;
    }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) =>
            unit == ComplexUnitType.Px ? value : value * metrics.Density;
    }
}

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        /// <summary>The stand-in device's network; Internet until a test switches it off.</summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    /// <summary>The stand-in device's network: the servers in this process answer the addresses
    /// they hold; nothing is reached while the device has no network.</summary>
    public static partial class Network
    {
        static readonly List<Func<Uri, Stream>> servers = new List<Func<Uri, Stream>>();
        static readonly Dictionary<string, Func<HttpRequestMessage, HttpResponseMessage>> hosts =
            new Dictionary<string, Func<HttpRequestMessage, HttpResponseMessage>>();

        public static void Serve(Func<Uri, Stream> server) { lock (servers) servers.Add(server); }

        /// <summary>A server in this process answers the https requests of the app's HttpClient
        /// to this host (through the device's tunnel).</summary>
        public static void Serve(string host, Func<HttpRequestMessage, HttpResponseMessage> server)
        {
            lock (hosts) hosts[host] = server;
            OpenTunnel();
        }

        static partial void OpenTunnel();

        public static Stream Get(Uri uri)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
                throw new HttpRequestException("The network is unreachable.");
            lock (servers)
                return servers.Select(server => server(uri)).FirstOrDefault(stream => stream != null)
                    ?? throw new HttpRequestException("Not found: " + uri);
        }
    }
}
