/*
 * Posts and cancels Android local notifications, each identified by the caller's key as the tag
 * together with the fixed id 0, so Criar and Remover must be given the same key; posting twice
 * with one key replaces the first notification.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Radio.App.Plugins.Notification;
using Android.Support.V4.App;
using Android.Media;

namespace Radio.App.Droid.Plugins.Notification
{
    public class LocalNotificationService : ILocalNotificationService
    {
        public void Remover(string chave)
        {
            NotificationManagerCompat.From(Application.Context).Cancel(chave, 0);
        }

        public void Criar(string chave, DateTime dataExecucao, string titulo, string mensagem)
        {
            NotificationCompat.Builder builder = new NotificationCompat.Builder(Application.Context)
            .SetAutoCancel(true)
            .SetContentTitle(titulo)
            .SetSmallIcon(Resource.Drawable.Icon)
            .SetContentText(mensagem);

            // SetWhen only sets the time shown on the notification, which is still posted at once;
            // a Local or Unspecified DateTime is read with the device's local offset.
            builder.SetWhen(new DateTimeOffset(dataExecucao).ToUnixTimeMilliseconds());
            builder.SetDefaults((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate);

            // Posted under its key, so Remover takes it away.
            NotificationManagerCompat.From(Application.Context).Notify(chave, 0, builder.Build());
        }
    }
}
