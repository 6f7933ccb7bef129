/*
 * Turns hardware and headset media-button presses into action intents for the player service. Only
 * key-down events count: play-pause and the headset hook become the toggle action, play, pause and
 * stop map to their own actions, and every other key is ignored.
 */
namespace Radio.App.Droid.Plugins.Media
{
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.Graphics;
    using Android.Media;
    using Android.OS;
    using Android.Support.V4.Media.Session;
    using Android.Util;
    using Android.Views;
    using Android.Webkit;
    using Android.Widget;
    using Java.Lang;
    using System;

    [BroadcastReceiver()]
    [IntentFilter(new[] {Intent.ActionMediaButton})]
    public class RemoteControlBroadcastReceiver : BroadcastReceiver
    {
        // The Java class name of this receiver; MediaPlayer combines it with the package name to
        // register the receiver for the media session.
        public string ComponentName
        {
            get
            {
                return this.Class.Name;
            }
        }

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action != Intent.ActionMediaButton)
            {
                return;
            }

            var key = (KeyEvent)intent.GetParcelableExtra(Intent.ExtraKeyEvent);
            // Key-up events are dropped so that a single press sends one action, not two.
            if (key.Action != KeyEventActions.Down)
            {
                return; // Do nothing on key release
            }

            // Every case below either assigns this value or returns, so the initial value is only
            // a placeholder for the compiler.
            string keyChosenAction = MediaPlayer.ActionPlay;
            switch (key.KeyCode)
            {
                case Keycode.Headsethook:
                case Keycode.MediaPlayPause:
                    // The toggle action pauses while playing and plays otherwise.
                    keyChosenAction = MediaPlayer.ActionTogglePlayback;
                    break;
                case Keycode.MediaPlay:
                    keyChosenAction = MediaPlayer.ActionPlay;
                    break;
                case Keycode.MediaPause:
                    keyChosenAction = MediaPlayer.ActionPause;
                    break;
                case Keycode.MediaStop:
                    keyChosenAction = MediaPlayer.ActionStop;
                    break;
                default:
                    return;
            }

            // An explicit intent for the player service that carries the action string; since
            // Android 5.0 a service can't be started through its intent filter.
            var serviceIntent = new Intent(context, typeof(MediaPlayer));
            serviceIntent.SetAction(keyChosenAction);
            context.StartService(serviceIntent);
        }
    }
}
