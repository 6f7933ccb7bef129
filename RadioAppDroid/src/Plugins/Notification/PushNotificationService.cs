/*
 * Receives push payloads and, when their additional data holds a CAMPAIGN-CMD entry, passes that
 * value to ExecutarVerCampanha on the static ViewModel, which must be assigned before such a
 * payload arrives; payloads without that key do nothing.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.Support.V4.App;
using Com.OneSignal;
using Java.Lang;
using MvvmCross.Platform;
using Radio.App.Plugins.Analytics;
using Radio.App.Plugins.Notification;
using System.Collections.Generic;
using Radio.App.ViewModels;
using Radio.App.Droid.Views;
using Android.App;

namespace Radio.App.Droid.Plugins.Notification
{
    public class PushNotificationService : IPushNotificationService
    {
        public static SimpleViewModel ViewModel { get; set; }

        public async Task RegistrarAsync(string categoria, string canal, string chaveSeguranca)
        {
            
        }

        public static void ExibirNotificacao(string message, Dictionary<string, object> additionalData, bool isActive)
        {
            if (additionalData != null && additionalData.Count > 0 && additionalData.ContainsKey("CAMPAIGN-CMD"))
            {
                object cmd = additionalData["CAMPAIGN-CMD"];

                // ToString on the stored object gives the command, so a value that is not a string
                // is passed in its text form.
                ViewModel.ExecutarVerCampanha(cmd.ToString());
            }
        }
    }
}
