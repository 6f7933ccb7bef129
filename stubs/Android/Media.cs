// Stand-in for Android's audio focus, network, Wi-Fi, location and the support libraries'
// notification and media session classes (Mono.Android and the support libraries are not served
// by any registry here). They keep their state where the device can show it; nothing plays.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.Media;
using Android.Support.V4.Media.Session;

namespace Android.Media
{
    public enum AudioFocus
    {
        Gain = 1,
        Loss = -1,
        LossTransient = -2,
        LossTransientCanDuck = -3
    }

    public enum AudioFocusRequest
    {
        Failed = 0,
        Granted = 1
    }

    public enum Stream
    {
        Music = 3
    }

    /// <summary>
    /// Focus is always granted; the device tells the holder when another app takes it.
    /// </summary>
    public class AudioManager : Java.Lang.Object
    {
        public interface IOnAudioFocusChangeListener
        {
            void OnAudioFocusChange(AudioFocus focusChange);
        }

        /// <summary>
        /// Focus is granted whatever the stream or hint. The listener replaces the previous holder
        /// without that holder being told of a loss, which Android would send.
        /// </summary>
        public AudioFocusRequest RequestAudioFocus(IOnAudioFocusChangeListener l, Stream streamType, AudioFocus durationHint)
        {
            Sistema.Sistema.DonoFocoAudio = l;
            return AudioFocusRequest.Granted;
        }

        public AudioFocusRequest AbandonAudioFocus(IOnAudioFocusChangeListener l)
        {
            if (Sistema.Sistema.DonoFocoAudio == l)
                Sistema.Sistema.DonoFocoAudio = null;
            return AudioFocusRequest.Granted;
        }
    }

    [Flags]
    public enum RemoteControlFlags
    {
        Previous = 1,
        Play = 4,
        PlayPause = 8,
        Pause = 16,
        Stop = 32,
        Next = 128
    }

    public class RemoteControlClient : Java.Lang.Object
    {
        /// <summary>
        /// The flags are dropped here.
        /// </summary>
        public void SetTransportControlFlags(RemoteControlFlags transportControlFlags)
        {
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _texto;

        private Uri(string texto, string scheme)
        {
            _texto = texto;
            Scheme = scheme;
        }

        public string Scheme { get; private set; }

        public static Uri Parse(string uriString)
        {
            var doisPontos = uriString.IndexOf(':');
            return new Uri(uriString, doisPontos < 0 ? null : uriString.Substring(0, doisPontos));
        }

        public static Uri FromParts(string scheme, string ssp, string fragment)
        {
            return new Uri(scheme + ":" + ssp + (fragment == null ? string.Empty : "#" + fragment), scheme);
        }

        public override string ToString()
        {
            return _texto;
        }
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnectedOrConnecting { get; set; }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo[] GetAllNetworkInfo()
        {
            return new[] { new NetworkInfo { IsConnectedOrConnecting = Sistema.Sistema.Aparelho.Conectado } };
        }
    }
}

namespace Android.Net.Wifi
{
    public enum WifiMode
    {
        Full = 1
    }

    public class WifiManager : Java.Lang.Object
    {
        /// <summary>
        /// The mode and the tag are ignored.
        /// </summary>
        public WifiLock CreateWifiLock(WifiMode lockType, string tag)
        {
            return new WifiLock();
        }

        public class WifiLock : Java.Lang.Object
        {
            public bool IsHeld { get; private set; }

            public void Acquire()
            {
                IsHeld = true;
            }

            /// <summary>
            /// One Release clears the lock whatever the number of Acquire calls, while Android's
            /// locks are reference-counted by default and need a release per acquire.
            /// </summary>
            public void Release()
            {
                IsHeld = false;
            }
        }
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    /// <summary>
    /// The device's location, or none when its location service is off.
    /// </summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        /// <summary>
        /// The provider name is ignored; any provider counts as enabled when the device has a
        /// location.
        /// </summary>
        public bool IsProviderEnabled(string provider)
        {
            return Sistema.Sistema.Aparelho.Localizacao != null;
        }

        public Location GetLastKnownLocation(string provider)
        {
            var local = Sistema.Sistema.Aparelho.Localizacao;
            return local == null ? null : new Location { Latitude = local[0], Longitude = local[1] };
        }
    }
}

namespace Android.Support.V4.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public const int VisibilityPublic = 1;

        public abstract class Style : Java.Lang.Object
        {
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notificacao = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetStyle(Style style) { return this; }
            public Builder SetContentTitle(string title) { _notificacao.Titulo = title; return this; }
            public Builder SetContentText(string text) { _notificacao.Texto = text; return this; }
            public Builder SetContentInfo(string info) { return this; }
            public Builder SetSmallIcon(int icon) { return this; }
            public Builder SetLargeIcon(Bitmap icon) { return this; }
            public Builder SetContentIntent(PendingIntent intent) { _notificacao.IntentConteudo = intent; return this; }
            public Builder SetDeleteIntent(PendingIntent intent) { _notificacao.IntentExclusao = intent; return this; }
            public Builder SetShowWhen(bool show) { return this; }
            public Builder SetAutoCancel(bool autoCancel) { _notificacao.CancelarAoTocar = autoCancel; return this; }
            public Builder SetOngoing(bool ongoing) { _notificacao.EmAndamento = ongoing; return this; }
            public Builder SetVisibility(int visibility) { return this; }
            public Builder SetWhen(long when) { _notificacao.Quando = when; return this; }
            public Builder SetDefaults(int defaults) { return this; }

            public Builder AddAction(Action action)
            {
                _notificacao.Acoes.Add(new KeyValuePair<string, PendingIntent>(action.Title, action.ActionIntent));
                return this;
            }

            /// <summary>
            /// Build returns the same Notification every time, so builder calls made after Build
            /// also alter notifications already built. The setters that only return this, such as
            /// icons, style and defaults, keep nothing.
            /// </summary>
            public Notification Build()
            {
                return _notificacao;
            }
        }

        public class Action : Java.Lang.Object
        {
            public string Title { get; private set; }

            public PendingIntent ActionIntent { get; private set; }

            public class Builder : Java.Lang.Object
            {
                private readonly Action _acao;

                public Builder(int icon, string title, PendingIntent intent)
                {
                    _acao = new Action { Title = title, ActionIntent = intent };
                }

                public Action Build()
                {
                    return _acao;
                }
            }
        }
    }

    /// <summary>
    /// Posts and cancels the app's notifications in the OS stand-in, keyed by tag and id.
    /// </summary>
    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context)
        {
            return new NotificationManagerCompat();
        }

        public void Notify(int id, Notification notification)
        {
            Notify(null, id, notification);
        }

        public void Notify(string tag, int id, Notification notification)
        {
            Sistema.Sistema.Notificacoes[Notification.Chave(tag, id)] = notification;
        }

        public void Cancel(int id)
        {
            Cancel(null, id);
        }

        public void Cancel(string tag, int id)
        {
            Sistema.Sistema.Notificacoes.Remove(Notification.Chave(tag, id));
        }

        public void CancelAll()
        {
            Sistema.Sistema.Notificacoes.Clear();
        }
    }
}

namespace Android.Support.V7.App
{
    public class NotificationCompat : Android.Support.V4.App.NotificationCompat
    {
        public class MediaStyle : Style
        {
            /// <summary>
            /// Every MediaStyle setting is ignored here.
            /// </summary>
            public MediaStyle SetMediaSession(MediaSessionCompat.Token token) { return this; }
            public MediaStyle SetShowCancelButton(bool show) { return this; }
            public MediaStyle SetCancelButtonIntent(PendingIntent pendingIntent) { return this; }
            public MediaStyle SetShowActionsInCompactView(params int[] actions) { return this; }
        }
    }
}

namespace Android.Support.V4.Media
{
    public class MediaMetadataCompat : Java.Lang.Object
    {
        public const string MetadataKeyAlbum = "android.media.metadata.ALBUM";
        public const string MetadataKeyArtist = "android.media.metadata.ARTIST";
        public const string MetadataKeyTitle = "android.media.metadata.TITLE";
        public const string MetadataKeyAlbumArt = "android.media.metadata.ALBUM_ART";
        public const string MetadataKeyArt = "android.media.metadata.ART";

        private readonly Dictionary<string, object> _valores = new Dictionary<string, object>();

        public string GetString(string key)
        {
            return _valores.TryGetValue(key, out var valor) ? valor as string : null;
        }

        public class Builder : Java.Lang.Object
        {
            private readonly MediaMetadataCompat _metadados = new MediaMetadataCompat();

            public Builder PutString(string key, string value)
            {
                _metadados._valores[key] = value;
                return this;
            }

            public Builder PutBitmap(string key, Bitmap value)
            {
                _metadados._valores[key] = value;
                return this;
            }

            public MediaMetadataCompat Build()
            {
                return _metadados;
            }
        }
    }
}

namespace Android.Support.V4.Media.Session
{
    public class PlaybackStateCompat : Java.Lang.Object
    {
        public const int StateNone = 0;
        public const int StateStopped = 1;
        public const int StatePaused = 2;
        public const int StatePlaying = 3;
        public const int StateBuffering = 6;
        public const int StateConnecting = 8;
        public const long ActionStop = 1;
        public const long ActionPause = 2;
        public const long ActionPlay = 4;
        public const long ActionSkipToPrevious = 16;
        public const long ActionSkipToNext = 32;
        public const long ActionPlayPause = 512;

        public int State { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly PlaybackStateCompat _estado = new PlaybackStateCompat();

            /// <summary>
            /// The actions are dropped, and SetState keeps only the state, not the position, speed
            /// or update time.
            /// </summary>
            public Builder SetActions(long capabilities)
            {
                return this;
            }

            public Builder SetState(int state, long position, float playbackSpeed, long updateTime)
            {
                _estado.State = state;
                return this;
            }

            public PlaybackStateCompat Build()
            {
                return _estado;
            }
        }
    }

    /// <summary>
    /// Keeps the playback state and metadata its controllers read; media buttons reach the app
    /// through its receiver, so the callback is not called.
    /// </summary>
    public class MediaSessionCompat : Java.Lang.Object
    {
        public const int FlagHandlesMediaButtons = 1;
        public const int FlagHandlesTransportControls = 2;

        public MediaSessionCompat(Context context, string tag, ComponentName mbrComponent, PendingIntent mbrIntent)
        {
            SessionToken = new Token(this);
        }

        public Token SessionToken { get; private set; }

        public bool Active { get; set; }

        public Java.Lang.Object RemoteControlClient
        {
            // Always null here.
            get { return null; }
        }

        internal PlaybackStateCompat Estado { get; private set; } = new PlaybackStateCompat();

        public void SetCallback(Callback callback)
        {
        }

        public void SetFlags(int flags)
        {
        }

        public void SetPlaybackState(PlaybackStateCompat state)
        {
            Estado = state;
        }

        /// <summary>
        /// The metadata is dropped here, so nothing built by MediaMetadataCompat reaches a
        /// controller.
        /// </summary>
        public void SetMetadata(MediaMetadataCompat metadata)
        {
        }

        /// <summary>
        /// Release only clears Active; the session and its state stay readable through controllers
        /// made from its token.
        /// </summary>
        public void Release()
        {
            Active = false;
        }

        public sealed class Token : Java.Lang.Object
        {
            internal Token(MediaSessionCompat sessao)
            {
                Sessao = sessao;
            }

            internal MediaSessionCompat Sessao { get; private set; }
        }

        public abstract class Callback : Java.Lang.Object
        {
            public virtual void OnPlay()
            {
            }

            public virtual void OnPause()
            {
            }

            public virtual void OnStop()
            {
            }
        }
    }

    public class MediaControllerCompat : Java.Lang.Object
    {
        private readonly MediaSessionCompat.Token _token;

        public MediaControllerCompat(Context context, MediaSessionCompat.Token sessionToken)
        {
            _token = sessionToken;
        }

        public PlaybackStateCompat PlaybackState
        {
            get { return _token.Sessao.Estado; }
        }
    }
}
