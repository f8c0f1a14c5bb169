/*
 * Reports the device's current network state as read from Xamarin.Essentials, either as a simple
 * connected flag or as the raw NetworkAccess value.
 */
using Xamarin.Essentials;

namespace Mirelor.Mobile.Helpers
{
    public static class CheckConnectivity
    {
        public static bool IsConnected()
        {
            var current = Connectivity.NetworkAccess;
            // Only full Internet access counts as connected, so Local, ConstrainedInternet, None
            // and Unknown all return false.
            if (current == NetworkAccess.Internet)
                return true;

            return false;
        }

        public static NetworkAccess GetNetworkAccess()
        {
            var current = Connectivity.NetworkAccess;
            switch (current)
            {
                case NetworkAccess.Unknown:
                    break;
                case NetworkAccess.None:
                    break;
                case NetworkAccess.Local:
                    break;
                case NetworkAccess.ConstrainedInternet:
                    break;
                case NetworkAccess.Internet:
                    break;
            }

            // Returns the value read above, whichever case matched.
            return current;
        }
    }
}
