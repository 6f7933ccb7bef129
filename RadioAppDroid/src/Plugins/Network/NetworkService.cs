/*
 * Reports whether any network on the device is connected or connecting, by walking every
 * NetworkInfo the Android connectivity manager returns; the first match answers true, and an empty
 * list or no match answers false.
 */
using Android.Content;
using MvvmCross.Platform;
using Android.Net;
using Radio.App.Plugins.Network;
using Android.App;
using Java.Lang;

namespace Radio.App.Droid.Plugins.Network
{
    public class NetworkService : INetworkService
    {
        public bool HasInternetAccess()
        {
            ConnectivityManager connec = (ConnectivityManager)Application.Context.GetSystemService(Android.Content.Context.ConnectivityService);
            foreach (NetworkInfo networkInfo in connec.GetAllNetworkInfo())
            {
                // Null entries in the array are skipped rather than dereferenced.
                if (networkInfo != default(NetworkInfo))
                {
                    if (networkInfo.IsConnectedOrConnecting)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
