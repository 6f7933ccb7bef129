/*
 * Opens this app's store page, built from the running package name, for both ReviewAppAsync and
 * GotoStoreAsync, which take identical steps and return true once an activity has been started.
 * IsPlayStoreInstalled picks the route. When it returns false, the market: scheme is tried first,
 * with the web page as the fallback. When it returns true, the web page is opened directly.
 * Neither method awaits anything, so each runs synchronously and returns a completed task.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Radio.App.Plugins.Store;

namespace Radio.App.Droid.Plugins.Store
{
    public class StoreService : IStoreService
    {
        public async Task<bool> ReviewAppAsync(string appId)
        {
            string appName = Application.Context.PackageName;

            if (!IsPlayStoreInstalled())
            {
                try
                {
                    // If no installed app handles market: links, StartActivity throws
                    // ActivityNotFoundException and the catch opens the same page on the web
                    // instead.
                    var localStoreIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + appName));
                    localStoreIntent.AddFlags(ActivityFlags.NewTask);
                    Application.Context.StartActivity(localStoreIntent);
                }
                catch (ActivityNotFoundException)
                {
                    Intent onlineStoreIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + appName));
                    onlineStoreIntent.AddFlags(ActivityFlags.NewTask);
                    Application.Context.StartActivity(onlineStoreIntent);
                }
            }
            else
            {
                // This branch has no fallback, so an ActivityNotFoundException here reaches the
                // caller.
                Intent onlineStoreIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + appName));
                onlineStoreIntent.AddFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(onlineStoreIntent);
            }

            return true;
        }

        public async Task<bool> GotoStoreAsync(string appId)
        {
            string appName = Application.Context.PackageName;

            if (!IsPlayStoreInstalled())
            {
                try
                {
                    var localStoreIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + appName));
                    localStoreIntent.AddFlags(ActivityFlags.NewTask);
                    Application.Context.StartActivity(localStoreIntent);
                }
                catch (ActivityNotFoundException)
                {
                    Intent onlineStoreIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + appName));
                    onlineStoreIntent.AddFlags(ActivityFlags.NewTask);
                    Application.Context.StartActivity(onlineStoreIntent);
                }
            }
            else
            {
                Intent onlineStoreIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + appName));
                onlineStoreIntent.AddFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(onlineStoreIntent);
            }

            return true;
        }

        /// <summary>
        /// Looks up the com.android.vending package. A missing package throws NameNotFoundException
        /// and yields false. A present package counts only if its label is not null and not exactly
        /// "Market", so the label "Market" gives false and any other label gives true.
        /// </summary>
        public static bool IsPlayStoreInstalled()
        {
            try
            {
                var appInfo = Application.Context.PackageManager.GetPackageInfo("com.android.vending", PackageInfoFlags.Activities).ApplicationInfo;
                string label = appInfo.LoadLabel(Application.Context.PackageManager);
                return ((label != null) && !label.Equals("Market"));
            }
            catch (Android.Content.PM.PackageManager.NameNotFoundException)
            {
                return false;
            }
        }

    }
}
