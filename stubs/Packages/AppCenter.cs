// Stand-in for Microsoft.AppCenter (not served by NuGet here): Start records the services;
// Crashes.TrackError writes the error to the device log.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Android.Util.Log.Info("AppCenter", "started " + string.Join(", ", services.Select(s => s.Name)));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics { }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var where = properties == null ? "" : " [" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "]";
            Android.Util.Log.Error("Crashes", exception + where);
        }
    }
}
