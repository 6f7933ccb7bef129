/*
 * Runs a live audio stream inside an Android service. Play builds an ExoPlayer pipeline from the
 * saved streaming URL, asks for audio focus and holds a wifi lock; Pause, Stop and Release tear
 * that pipeline down again. Every state change goes through OnStateChanged, which updates the
 * media session's playback state, swaps the notification, starts or stops song-metadata monitoring
 * and then raises CurrentStateChanged. Song data from the IAoVivoService event fills the title,
 * artist and artwork properties that feed both the notification and the session metadata. Commands
 * arrive as intent actions in OnStartCommand, sent by notification buttons and the media-button
 * receiver, and the player field is static, so every instance of the service shares it.
 */
namespace Radio.App.Droid.Plugins.Media
{
    using System;
    using Com.Google.Android.Exoplayer;
    using Android.App;
    using Android.Content;
    using Android.Graphics;
    using Android.Media;
    using Android.Net;
    using Android.Net.Wifi;
    using Android.OS;
    using Android.Provider;
    using Android.Webkit;
    using Android.Widget;
    using Android.Support.V7.App;
    using Android.Support.V4.Media;
    using Android.Support.V4.App;
    using Android.Support.V4.Media.Session;
    using Com.Google.Android.Exoplayer.Extractor;
    using Com.Google.Android.Exoplayer.Upstream;
    using Com.Google.Android.Exoplayer.Util;
    using Radio.App.Plugins.Analytics;
    using Radio.App.Plugins.Media;
    using System.Net.Http;
    using MvvmCross.Platform;
    using Radio.App.Services;
    using Radio.App.Model;
    using Android.Util;

    /// <summary>
    /// Android service that owns the single static player, audio focus, wifi lock, media session
    /// and notification; the intent filter lists the action constants, though ActionNext and
    /// ActionPrevious are not listed and not handled.
    /// </summary>
    [Service]
    [IntentFilter(new[] {
		ActionPlay, 
		ActionPause, 
		ActionStop, 
		ActionVolume,
		ActionVolumeUser,
		ActionTogglePlayback })]
    public sealed class MediaPlayer : Service, AudioManager.IOnAudioFocusChangeListener
    {
        // Raised after each song update from the live service, once the artwork step has finished
        // or been cancelled.
        public event EventHandler<AoVivoEventArgs> MusicaAtualizada;
        // Raised at the end of every OnStateChanged call and carries CurrentPlayerState.
        public event EventHandler<PlayerEventArgs> CurrentStateChanged;
        // Raised with null event args by OnPlayerError, just before it pauses.
        public event EventHandler MediaFailed;

        // These action strings are matched in OnStartCommand and are what the notification buttons
        // and the media-button receiver send to the service.
        public const string ActionPlay = "com.syvario.belbetor.action.PLAY";
        public const string ActionPause = "com.syvario.belbetor.action.PAUSE";
        public const string ActionStop = "com.syvario.belbetor.action.STOP";
        public const string ActionVolume = "com.syvario.belbetor.action.VOLUME";
        public const string ActionVolumeUser = "com.syvario.belbetor.action.VOLUME.URS";
        // Pauses when CurrentPlayerState is Tocando and plays otherwise.
        public const string ActionTogglePlayback = "com.syvario.belbetor.action.TOGGLEPLAYBACK2";
        public const string ActionNext = "com.syvario.belbetor.action.NEXT";
        public const string ActionPrevious = "com.syvario.belbetor.action.PREVIOUS";

        // Resolved through MvvmCross in OnCreate; it supplies the song-metadata stream and its
        // MusicaAtualizada event.
        private IAoVivoService _aoVivoService;

        // Static, so a player outlives the service instance that made it; Pause, Stop and Release
        // each release it and set it to null, and Play creates a new one whenever it is null.
        private static IExoPlayer mediaPlayer;
        // The extractor buffer is made of 64 KiB segments; 65,536 times 256 gives 16,777,216 bytes
        // as the total buffer size passed to ExtractorSampleSource.
        private const int BUFFER_SEGMENT_SIZE = 64 * 1024;
        private const int BUFFER_SEGMENT_COUNT = 256;
        private MediaPlayerListener playerListener;
        // The audio renderer of the current pipeline; OnVolumeChanged sends its volume messages
        // here, so it must belong to the live player.
        private MediaCodecAudioTrackRenderer aRenderer;
        private NotificationManagerCompat notificationManager;
        private AudioManager audioManager;
        private WifiManager wifiManager;
        // Created on first acquire and set to null after each release, so the next acquire builds
        // a new lock.
        private WifiManager.WifiLock wifiLock;
        // One id is used for Notify, Cancel and StartForeground, so each new notification replaces
        // the previous one.
        private const int NotificationId = 123456;
        private MediaSessionCompat mediaSessionCompat;
        private MediaControllerCompat mediaControllerCompat;
        private ComponentName remoteComponentName;
        // Set in OnBind and handed to the media session callback by InitMediaSession.
        private IBinder binder;

        // Sets the starting state before OnCreate runs: stopped, volume 100 on the percent scale,
        // and placeholder album, cover URL, artist and title that are shown until the first song
        // update.
        public MediaPlayer()
        {
            // This single client is reused for every artwork download in AtualizarCover and
            // AtualizarAlbum.
            http = new System.Net.Http.HttpClient(new ModernHttpClient.NativeMessageHandler());
            CurrentPlayerState = MediaPlayerState.Parado;
            Volume = 100;

            MusicAlbum = "Estação Aurora";
            MusicCoverUrl = "http://media.example/assets/STATION_COVER.jpg";
            MusicArtist = "Sempre a frente";
            MusicTitle = "Estação Aurora";
        }

        public MediaPlayerState CurrentPlayerState { get; private set; }
        // A percent value that OnVolumeChanged divides by 100, so 100 reaches the renderer as 1.0.
        public double Volume { get; set; }

        #region override
        // Loads the fallback notification icon, the activity type that notification taps open and
        // the audio and wifi system services. MvvmCross setup must be finished before Mvx.Resolve
        // can return IAoVivoService.
        public override void OnCreate()
        {
            base.OnCreate();

            Icon = BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.Icon);
            MainViewType = typeof(global::Radio.App.Droid.Views.InitView);
            playerListener = new MediaPlayerListener(this);
            audioManager = (AudioManager)GetSystemService(AudioService);
            wifiManager = (WifiManager)GetSystemService(WifiService);
            remoteComponentName = new ComponentName(this.PackageName, new RemoteControlBroadcastReceiver().ComponentName);

            MvvmCross.Droid.Platform.MvxAndroidSetupSingleton.EnsureSingletonAvailable(this.ApplicationContext)
                                .EnsureInitialized();

            _aoVivoService = Mvx.Resolve<IAoVivoService>();

            notificationManager = NotificationManagerCompat.From(ApplicationContext);
        }

        // Creates a new binder on each bind and keeps it so that InitMediaSession can pass it to
        // the session callback.
        public override IBinder OnBind(Android.Content.Intent intent)
        {
            binder = new MediaPlayerServiceBinder(this);
            return this.binder;
        }

        public override bool OnUnbind(Intent intent)
        {
            return base.OnUnbind(intent);
        }
        #endregion

        #region Public methods
        // Re-publishes the state of a player that outlived an earlier service instance. Preparing
        // and buffering report Buffering; ready reattaches the listener and wifi lock through
        // Reiniciar and reports Tocando; any other state, or no player at all, reports nothing.
        public void RestaurarEstadoPlayer()
        {
            if (mediaPlayer != null)
            {
                switch (mediaPlayer.PlaybackState)
                {
                    case ExoPlayer.StatePreparing:
                        OnStateChanged(MediaPlayerState.Buffering);
                        break;
                    case ExoPlayer.StateBuffering:
                        OnStateChanged(MediaPlayerState.Buffering);
                        break;
                    case ExoPlayer.StateReady:
                        Reiniciar();
                        OnStateChanged(MediaPlayerState.Tocando);
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion

        #region Private methods

		// Builds the session and its controller together only once, but on every call reactivates
		// the session and resets its callback and flags. Exceptions are swallowed, so after a
		// failure the session can stay null, and the methods that check for it then return early.
		private void InitMediaSession()
        {
            try
            {
                if (mediaSessionCompat == null)
                {
                    var activityIntent = new Intent(Application.Context, MainViewType);
                    PendingIntent pi = PendingIntent.GetActivity(ApplicationContext, 0, activityIntent, 0);

                    remoteComponentName = new ComponentName(this.PackageName, new RemoteControlBroadcastReceiver().ComponentName);
                    mediaSessionCompat = new MediaSessionCompat(this.ApplicationContext, Application.Context.PackageName, remoteComponentName, pi);
                    mediaControllerCompat = new MediaControllerCompat(this.ApplicationContext, mediaSessionCompat.SessionToken);
                }
                mediaSessionCompat.Active = true;
                // Transport commands that arrive through the session go to a callback built on the
                // binder from OnBind.
                mediaSessionCompat.SetCallback(new MediaSessionCallback((MediaPlayerServiceBinder)binder));
                mediaSessionCompat.SetFlags((MediaSessionCompat.FlagHandlesTransportControls | MediaSessionCompat.FlagHandlesMediaButtons));
            }
            catch (Exception)
            {
            }
        }

        // Reattaches the listener and takes the wifi lock again for a player that is already
        // prepared, without rebuilding the pipeline. It does nothing while the controller reports
        // buffering, connecting or playing.
        private void Reiniciar()
        {
            if (mediaControllerCompat != null)
            {
                if (mediaControllerCompat.PlaybackState.State == PlaybackStateCompat.StateBuffering
                    || mediaControllerCompat.PlaybackState.State == PlaybackStateCompat.StateConnecting
                    || mediaControllerCompat.PlaybackState.State == PlaybackStateCompat.StatePlaying)
                {
                    return;
                }
            }

            if (mediaSessionCompat == null)
            {
                InitMediaSession();
            }

            // Reiniciar is called only from RestaurarEstadoPlayer after it has checked that a
            // ready player exists, so mediaPlayer is set here.
            mediaPlayer.AddListener(playerListener);

            AcquireWifiLock();
        }

        /// <summary>
        /// Starts the media player
        /// </summary>
        public void Play()
        {
            // Pause, Stop and Release leave this static field null, so a new player with one
            // renderer slot is made here whenever none exists.
            if (mediaPlayer == null)
            {
                mediaPlayer = ExoPlayerFactory.NewInstance(1);
            }

            // Repeated play requests are ignored while the session still reports buffering,
            // connecting or playing, so a second tap does not rebuild a running pipeline.
            if (mediaControllerCompat != null)
            {
                if (mediaControllerCompat.PlaybackState.State == PlaybackStateCompat.StateBuffering
                    || mediaControllerCompat.PlaybackState.State == PlaybackStateCompat.StateConnecting
                    || mediaControllerCompat.PlaybackState.State == PlaybackStateCompat.StatePlaying)
                {
                    return;
                }
            }

            if (mediaSessionCompat == null)
            {
                InitMediaSession();
            }

            // Buffering is reported before the pipeline exists, which also stops metadata
            // monitoring until the state becomes Tocando.
            OnStateChanged(MediaPlayerState.Buffering);

            // StreamingUrl falls back to the stored preference and then to a built-in default.
            Android.Net.Uri audioUri = Android.Net.Uri.Parse(StreamingUrl);
            String userAgent = ExoPlayerUtil.GetUserAgent(this, Application.Context.PackageName);
            var allocator = new DefaultAllocator(BUFFER_SEGMENT_SIZE);
            var extractors = new IExtractor[] { };
            var dataSource = new DefaultUriDataSource(this, userAgent);
            var sampleSource = new ExtractorSampleSource(audioUri, dataSource, allocator, BUFFER_SEGMENT_SIZE * BUFFER_SEGMENT_COUNT, extractors);
            aRenderer = new MediaCodecAudioTrackRenderer(sampleSource, MediaCodecSelector.Default);
            // The listener is added before Prepare so it receives the state changes caused by
            // preparation.
            mediaPlayer.AddListener(playerListener);
            mediaPlayer.Prepare(new TrackRenderer[] { aRenderer });
            // Playback starts on its own once the renderer has buffered enough.
            mediaPlayer.PlayWhenReady = true;

            // Each Play builds a fresh renderer, so the stored volume has to be applied to it
            // again here.
            OnVolumeChanged((float)Volume, false);

            // Focus is requested once more on denial. If that also fails the state is reset and an
            // error is raised, and the wifi lock is not taken.
            if (audioManager.RequestAudioFocus(this, Stream.Music, AudioFocus.Gain)
				!= AudioFocusRequest.Granted)
            {
                ReleaseWifiLock();
                if (audioManager.RequestAudioFocus(this, Stream.Music, AudioFocus.Gain)
                    != AudioFocusRequest.Granted)
                {
                    OnStateChanged(MediaPlayerState.Parado);
                    OnPlayerError("Não foi possível inicializar o player. Tente novamente, e se o erro persistir, nos envie uma mensagem pelo Fale Conosco.");
                    return;
                }
            }

            // This line is reached when either focus request was granted.
            AcquireWifiLock();
        }

        /// <summary>
        /// Releases the media player resources
        /// </summary>
        public void Release()
        {
            // Unlike Stop and Pause, Release raises no state change. It removes the foreground
            // notification, the session and metadata monitoring directly, then releases the player
            // if one exists.
            StopForeground(true);
            notificationManager.CancelAll();
            UnregisterMediaSessionCompat();
            PararMonitoramentoStreamingMetadata();
            if (mediaPlayer != null)
            {
                audioManager.AbandonAudioFocus(this);
                ReleaseWifiLock();
                mediaPlayer.RemoveListener(playerListener);
                mediaPlayer.Stop();
                mediaPlayer.Release();
                mediaPlayer = null;
            }
        }

        /// <summary>
        /// Stops the media player
        /// </summary>
        public void Stop()
        {
            // The state change runs first, while the player and session still exist, because
            // UpdatePlaybackState returns early once either one is null.
            OnStateChanged(MediaPlayerState.Parado);

            if (mediaPlayer != null)
            {
                audioManager.AbandonAudioFocus(this);
                ReleaseWifiLock();
                // Stop releases the session, so the next Play creates a new one through
                // InitMediaSession; Pause keeps it.
                UnregisterMediaSessionCompat();
                mediaPlayer.RemoveListener(playerListener);
                mediaPlayer.Stop();
                mediaPlayer.Release();
                mediaPlayer = null;
            }

            // This runs whether or not a player existed.
            playerListener.ContabilizarTempoTotalAudio();
        }

        /// <summary>
        /// Pauses the media player
        /// </summary>
        public void Pause()
        {
			// Pausado is reported before the player is released, for the same reason as in Stop.
			// The player is then torn down just as in Stop, so resuming goes through Play and a
			// new pipeline, while the media session stays.
			OnStateChanged(MediaPlayerState.Pausado);

            if (mediaPlayer != null)
            {
                audioManager.AbandonAudioFocus(this);
                ReleaseWifiLock();
                mediaPlayer.RemoveListener(playerListener);
                mediaPlayer.Stop();
                mediaPlayer.Release();
                mediaPlayer = null;
            }

            playerListener.ContabilizarTempoTotalAudio();
        }

        public void PlayNext()
        {
        }

        public void PlayPrevious()
        {
        }

		// Publishes the given PlaybackStateCompat state to the session with position 0 and speed 1
		// and advertises play, pause, stop, skip and play-pause. Before Lollipop the same set is
		// also put on the legacy remote control client. Failures are sent to analytics instead of
		// being thrown.
		private void UpdatePlaybackState(int state)
        {
 			if (mediaSessionCompat == null || mediaPlayer == null)
            {
                return;
            }

            try
            {
                var playbackState = new PlaybackStateCompat.Builder()
                         .SetActions(
                             PlaybackStateCompat.ActionPlay |
                                 PlaybackStateCompat.ActionPause |
                                 PlaybackStateCompat.ActionStop |
                                 PlaybackStateCompat.ActionSkipToPrevious |
                                 PlaybackStateCompat.ActionSkipToNext |
                                 PlaybackStateCompat.ActionPlayPause)
                             .SetState(state, 0, 1, SystemClock.ElapsedRealtime());

                mediaSessionCompat.SetPlaybackState(playbackState.Build());
                if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop
                    && mediaSessionCompat.RemoteControlClient != null
                    && mediaSessionCompat.RemoteControlClient is RemoteControlClient)
                {
                    var remoteControlClient = (RemoteControlClient)mediaSessionCompat.RemoteControlClient;
                    var flags = (RemoteControlFlags.Play | RemoteControlFlags.PlayPause | RemoteControlFlags.Pause | RemoteControlFlags.Stop | RemoteControlFlags.Previous | RemoteControlFlags.Next);
                    remoteControlClient.SetTransportControlFlags(flags);
                }
            }
            catch (Exception ex)
            {
                Mvx.Resolve<IAnalyticsService>().SendException("PLAYSERVICE-UPDATEPLAYBACKSTATE", ex, false);
            }
        }

		// Builds the media-style notification from the current title, artist, album and artwork,
		// with one play or pause button chosen from the controller's state, then pushes the
		// session metadata. With ongoing true the notification also becomes the foreground
		// notification and can't be swiped away; otherwise it is dismissable.
		private void StartNotification(bool ongoing)
        {
            // The media style needs the session token. Whenever a session exists the controller
            // used below exists too, because both are created together.
            if (mediaSessionCompat == null)
            {
                return;
            }

            var activityIntent = new Intent(ApplicationContext, MainViewType);
			PendingIntent pendingIntent = PendingIntent.GetActivity(ApplicationContext, 0, activityIntent, PendingIntentFlags.UpdateCurrent);

            var mediaStyle = new Android.Support.V7.App.NotificationCompat.MediaStyle();
            mediaStyle.SetMediaSession(mediaSessionCompat.SessionToken);
            var stopIntent = new Intent(ApplicationContext, typeof(MediaPlayer));
            stopIntent.SetAction(ActionStop);
			// Request code 1 is shared with the play and pause buttons, but a different action
			// keeps each pending intent distinct, and CancelCurrent replaces any earlier stop
			// intent.
			PendingIntent stopPendingIntent = PendingIntent.GetService(ApplicationContext, 1, stopIntent, PendingIntentFlags.CancelCurrent);
            mediaStyle.SetShowCancelButton(true).SetCancelButtonIntent(stopPendingIntent);

            // The large icon falls back to the app icon loaded in OnCreate until AtualizarAlbum
            // has decoded an album image.
            var notificationBuilder = new Android.Support.V4.App.NotificationCompat.Builder(ApplicationContext)
                .SetStyle(mediaStyle)
                .SetContentTitle(MusicTitle)
                .SetContentText(MusicArtist)
                .SetContentInfo(MusicAlbum)
                .SetSmallIcon(Resource.Drawable.Icon)
                .SetLargeIcon(Album == null ? Icon : Album)
                .SetContentIntent(pendingIntent)
                .SetShowWhen(false)
                .SetAutoCancel(!ongoing)
				.SetOngoing(ongoing)
				.SetVisibility(Android.Support.V4.App.NotificationCompat.VisibilityPublic)
                .SetDeleteIntent(PendingIntent.GetBroadcast(ApplicationContext, 99, new Intent(ActionStop), PendingIntentFlags.UpdateCurrent));

            // While playing, the single button carries the stop icon labelled Parar and sends
            // ActionPause; in any other state it is a play button.
            if (mediaControllerCompat.PlaybackState.State == PlaybackStateCompat.StatePlaying)
            {
                notificationBuilder.AddAction(GenerateActionCompat(Resource.Drawable.ic_action_stop, "Parar", ActionPause));
            }
            else
            {
                notificationBuilder.AddAction(GenerateActionCompat(Resource.Drawable.ic_action_play, "Iniciar", ActionPlay));
            }

            // Index 0 is the only action added, and it is shown in the collapsed view.
            mediaStyle.SetShowActionsInCompactView(new int[] { 0 });

            var notification = notificationBuilder.Build();
            if (ongoing)
            {
                StartForeground(NotificationId, notification);
            }
            notificationManager.Notify(NotificationId, notification);
            // The session metadata is refreshed every time the notification is rebuilt, so both
            // show the same song.
            UpdateMediaMetadataCompat();
        }

        // Wraps an action string in a pending intent for this service with request code 1;
        // ActionStop gets CancelCurrent, every other action gets UpdateCurrent.
        private Android.Support.V4.App.NotificationCompat.Action GenerateActionCompat(int icon, string title, string intentAction)
        {
			Intent intent = new Intent(ApplicationContext, typeof(MediaPlayer));
            intent.SetAction(intentAction);
			PendingIntentFlags flags = PendingIntentFlags.UpdateCurrent;
            if (intentAction.Equals(ActionStop))
            {
				flags = PendingIntentFlags.CancelCurrent;
            }
			PendingIntent pendingIntent = PendingIntent.GetService(ApplicationContext, 1, intent, flags);

            return new Android.Support.V4.App.NotificationCompat.Action.Builder(icon, title, pendingIntent).Build();
        }

        // Stores the new song's URLs, artist and title, refreshes the artwork and the
        // notification, then raises MusicaAtualizada with the same data. The album image is
        // downloaded again only when its URL changed or no album is loaded yet.
        public async System.Threading.Tasks.Task UpdateMediaMetadataCompat(NoAr noAr)
        {
            try
            {
                var atualizarCover = MusicCoverUrl != noAr.Musica.ArtistaFotoUrl || Cover == null;
                var atualizarAlbum = MusicAlbumUrl != noAr.Musica.AlbumCapaUrl || Album == null;

                // The comparisons above must run before these assignments; afterwards the stored
                // URLs would always match.
                MusicAlbumUrl = noAr.Musica.AlbumCapaUrl;
                MusicCoverUrl = noAr.Musica.ArtistaFotoUrl;
                MusicArtist = noAr.Musica.Artista;
                MusicTitle = noAr.Musica.Titulo;

                await AtualizarCover(false, atualizarAlbum);
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                ;
            }
            // This is outside the try, so listeners still hear about the song when the artwork
            // refresh was cancelled.
            OnMusicaAtualizada(noAr);
        }

		// Copies the text fields and both bitmaps into the session metadata; StartNotification
		// calls it every time it runs.
		private void UpdateMediaMetadataCompat()
        {
            if (mediaSessionCompat == null)
            {
                return;
            }

			var metadata = new MediaMetadataCompat.Builder();
			metadata.PutString(MediaMetadataCompat.MetadataKeyAlbum, MusicAlbum)
                .PutString(MediaMetadataCompat.MetadataKeyArtist, MusicArtist)
                .PutString(MediaMetadataCompat.MetadataKeyTitle, MusicTitle);
            
			metadata.PutBitmap(MediaMetadataCompat.MetadataKeyAlbumArt, Album);
			metadata.PutBitmap(MediaMetadataCompat.MetadataKeyArt, Cover);

            mediaSessionCompat.SetMetadata(metadata.Build());
        }

        // Downloads the artist photo only when atualizarCover is true and decodes it scaled toward
        // the screen size, then passes to AtualizarAlbum in both branches, so the notification is
        // rebuilt either way. Any failure is sent to analytics with the cover URL and skips the
        // album step.
        private async System.Threading.Tasks.Task AtualizarCover(bool atualizarCover, bool atualizarAlbum)
        {
            try
            {
                if (atualizarCover)
                {
                    var content = await http.GetByteArrayAsync(MusicCoverUrl);
                    // The first pass decodes only the bounds, which fills OutWidth and OutHeight
                    // without allocating pixels, so GetSampleSize can choose a reduction before
                    // the real decode.
                    BitmapFactory.Options options = new BitmapFactory.Options() { InJustDecodeBounds = true };
                    await BitmapFactory.DecodeByteArrayAsync(content, 0, content.Length, options);

                    options.InSampleSize = this.GetSampleSize(options
                                                              , this.Resources.DisplayMetrics.WidthPixels
                                                              , this.Resources.DisplayMetrics.HeightPixels);

                    // The second pass decodes the pixels at the chosen sample size.
                    options.InJustDecodeBounds = false;
                    Cover = await BitmapFactory.DecodeByteArrayAsync(content, 0, content.Length, options);

                    await AtualizarAlbum(atualizarAlbum);
                }
                else
                {
                    await AtualizarAlbum(atualizarAlbum);
                }
            }
            catch (System.Exception ex)
            {
                Mvx.Resolve<IAnalyticsService>().SendException("PLAYSERVICE-ATUALIZARCOVER", ex, false, MusicCoverUrl);
            }
        }

		// Fetches and decodes the album art when asked, aiming at 256 by 256 pixels. In both
		// branches it then drops the foreground notification and posts a new one whose ongoing
		// flag follows whether the controller reports playing.
		private async System.Threading.Tasks.Task AtualizarAlbum(bool atualizarAlbum)
        {
            try
            {
                if (atualizarAlbum)
                {
                    var content = await http.GetByteArrayAsync(MusicAlbumUrl);
                    BitmapFactory.Options options = new BitmapFactory.Options() { InJustDecodeBounds = true };
                    await BitmapFactory.DecodeByteArrayAsync(content, 0, content.Length, options);

                    options.InSampleSize = this.GetSampleSize(options, 256, 256);

                    options.InJustDecodeBounds = false;
                    Album = await BitmapFactory.DecodeByteArrayAsync(content, 0, content.Length, options);

                    // Foreground is dropped and the old notification cancelled first;
                    // StartNotification enters foreground again only when playing.
                    this.StopForeground(true);
                    this.notificationManager.Cancel(NotificationId);
                    StartNotification(mediaControllerCompat.PlaybackState.State == PlaybackStateCompat.StatePlaying);
                }
                else
                {
                    this.StopForeground(true);
                    this.notificationManager.Cancel(NotificationId);
                    StartNotification(mediaControllerCompat.PlaybackState.State == PlaybackStateCompat.StatePlaying);
                }
            }
            catch (System.Exception ex)
            {
                Mvx.Resolve<IAnalyticsService>().SendException("PLAYSERVICE-ATUALIZARALBUM", ex, false, MusicAlbumUrl);
            }
        }

        // Returns the largest power of two, for InSampleSize, that keeps both halved dimensions
        // divided by it at or above the requested size, and 1 when the image already fits. For a
        // 1000 by 800 image and 256 by 256: the halves are 500 and 400, both at least 256 at size
        // 1, so the size becomes 2; 400 / 2 = 200 is below 256, so 2 is returned and the image
        // decodes at about 500 by 400.
        private int GetSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            // Raw height and width of image
            int height = options.OutHeight;
            int width = options.OutWidth;

            // Calculate the largest sample we can use
            double sampleSize = 1;

            // Non-positive bounds never exceed the request, so the result stays 1.
            if (height > reqHeight || width > reqWidth)
            {
                int halfHeight = height / 2;
                int halfWidth = width / 2;

                // Calculate the largest sample size that would not push either the width or the height under the expected value
                while (((halfHeight / sampleSize) >= reqHeight) && ((halfWidth / sampleSize) >= reqWidth))
                {
                    sampleSize *= 2;
                }
            }

            // The double only ever holds powers of two here, so the cast loses nothing.
            return (int)(sampleSize);
        }

        // Maps each incoming action to a player method. Intents that have no action, including a
        // null intent, are ignored, and the result comes from the base implementation.
        [Obsolete("deprecated")]
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (intent != null && !String.IsNullOrEmpty(intent.Action))
            {
                var action = intent.Action;

                switch (action)
                {
                    case ActionPlay:
                        Play();
                        break;
                    case ActionPause:
                        Pause();
                        break;
                    case ActionStop:
                        Stop();
                        break;
                    case ActionTogglePlayback:
                        if (CurrentPlayerState == MediaPlayerState.Tocando) Pause();
                        else Play();
                        break;
                    case ActionVolume:
                        // The volume value is read from a float extra keyed by the action string
                        // itself; it is stored in Volume and sent to the renderer when a player
                        // exists.
                        if (intent.Extras.ContainsKey(ActionVolume))
                        {
                            var volume = intent.GetFloatExtra(ActionVolume, (float)this.Volume);
                            this.OnVolumeChanged(volume);
                        }
                        break;
                    case ActionVolumeUser:
                        if (intent.Extras.ContainsKey(ActionVolumeUser))
                        {
                            var volume = intent.GetFloatExtra(ActionVolumeUser, (float)this.Volume);
                            this.OnVolumeChanged(volume, false);
                        }
                        break;
                    default:
                        break;
                }
            }
            return base.OnStartCommand(intent, flags, startId);
        }

        // WifiMode.Full keeps the wifi radio active while the screen is off so the stream keeps
        // downloading.
        private void AcquireWifiLock()
        {
            if (wifiLock == null)
            {
                wifiLock = wifiManager.CreateWifiLock(WifiMode.Full, "syvario_dorrivex_wifi_lock");
            }

            wifiLock.Acquire();
        }

        private void ReleaseWifiLock()
        {
            if (wifiLock == null)
            {
                return;
            }
            wifiLock.Release();
            wifiLock = null;
        }

		// Releases and disposes the session and clears the field so InitMediaSession builds a
		// fresh one; errors are ignored.
		private void UnregisterMediaSessionCompat()
        {
            try
            {
                if (mediaSessionCompat != null)
                {
                    mediaSessionCompat.Release();
                    mediaSessionCompat.Dispose();
                    mediaSessionCompat = null;
                }
            }
            catch (Exception)
            {
                
            }
        }
        #endregion

        #region Streaming Media Metadata
        // Streaming e Metadata
        private String _streamingUrl;
        // Reads the URL lazily from the app's private shared preferences and falls back to a
        // built-in default when nothing is saved. The setter saves the value with Apply, which
        // writes in the background, and updates the cached field at once; an empty cached value is
        // read from preferences again on the next get.
        public string StreamingUrl
        {
            get
            {
                if (String.IsNullOrEmpty(this._streamingUrl))
                {
                    var prefs = Android.App.Application.Context.GetSharedPreferences("syvario-belbetor", FileCreationMode.Private);
                    this._streamingUrl = prefs.GetString("streaming-url", "http://stream.example:8270/live");
                }
                return this._streamingUrl;
            }
            set
            {
                var prefs = Android.App.Application.Context.GetSharedPreferences("syvario-belbetor", FileCreationMode.Private);
                var prefEditor = prefs.Edit();
                prefEditor.PutString("streaming-url", value);
                prefEditor.Apply();

                this._streamingUrl = value;
            }
        }

        // The activity type opened by the notification and session intents; it is set in OnCreate.
        private Type MainViewType { get; set; }
        private Bitmap Icon { get; set; }
        // The artist photo decoded by AtualizarCover, stored in the session metadata as the art.
        private Bitmap Cover { get; set; }
        // The album image decoded by AtualizarAlbum, used as the notification's large icon and as
        // the album art.
        private Bitmap Album { get; set; }
        private string MusicTitle { get; set; }
        private string MusicAlbum { get; set; }
        private string MusicAlbumUrl { get; set; }
        private string MusicCoverUrl { get; set; }
        private string MusicArtist { get; set; }

        private HttpClient http;
        // True while this service is subscribed to the live service's MusicaAtualizada event; it
        // guards against subscribing twice.
        private bool _monitorandoMetadata;

        // Starts the metadata stream for the current StreamingUrl and subscribes, but only when
        // the live service isn't already streaming and this service hasn't subscribed.
        // OnStateChanged calls it when the state becomes Tocando.
        private void MonitorarStreamingMetadata()
        {
            if (!_aoVivoService.StreamingRodando && !_monitorandoMetadata)
            {
                _aoVivoService.IniciarStreaming(StreamingUrl);
                _aoVivoService.MusicaAtualizada += AoVivoService_MusicaAtualizada;
                _monitorandoMetadata = true;
            }
        }

        // An async void event handler that ignores updates missing either the on-air data or its
        // song.
        public async void AoVivoService_MusicaAtualizada(object sender, AoVivoEventArgs e)
        {
            if (e.NoAr != null && e.NoAr.Musica != null)
            {
                await UpdateMediaMetadataCompat(e.NoAr);
            }
        }

        // Runs for Buffering, Pausado, Parado and in Release, and does nothing when this service
        // never subscribed.
        private void PararMonitoramentoStreamingMetadata()
        {
            if (_monitorandoMetadata)
            {
                // The stream is only stopped when the service reports it is running, but the
                // handler is always detached, so a stream that stopped on its own is not
                // subscribed twice.
                if (_aoVivoService.StreamingRodando)
                {
                    _aoVivoService.PararStreaming();
                }
                _aoVivoService.MusicaAtualizada -= AoVivoService_MusicaAtualizada;
                _monitorandoMetadata = false;
            }
        }
        #endregion

        // Focus changes are ignored when there is no player. Gaining focus calls Play, which
        // returns early while the session still reports playing, and restores volume 100. A
        // permanent loss pauses, which releases the player; a transient loss mutes to 0 and a
        // duckable loss lowers the volume to 10, and in both of those the stream keeps running.
        public void OnAudioFocusChange(AudioFocus focusChange)
        {
            if (mediaPlayer != null)
            {
                switch (focusChange)
                {
                    case AudioFocus.Gain:
                        Play();
                        OnVolumeChanged(100.0f);
                        break;
                    case AudioFocus.Loss:
                        Pause();
                        break;
                    case AudioFocus.LossTransient:
                        OnVolumeChanged(0.0f);
                        break;
                    case AudioFocus.LossTransientCanDuck:
                        OnVolumeChanged(10.0f);
                        break;

                    default:
                        break;

                }
            }
        }

        // The central state transition: each case first pushes the matching session playback
        // state, then updates CurrentPlayerState, the notification and metadata monitoring.
        // Tocando replaces any notification with an ongoing foreground one and starts metadata;
        // Pausado and Parado drop foreground and stop metadata, and only Pausado posts a
        // dismissable notification when the stream URL is well formed. Buffering leaves the
        // notification as it is.
        internal void OnStateChanged(MediaPlayerState e)
        {
            switch (e)
            {
                case MediaPlayerState.Buffering:
                    UpdatePlaybackState(PlaybackStateCompat.StateBuffering);
                    this.CurrentPlayerState = e;
                    PararMonitoramentoStreamingMetadata();
                    break;
                case MediaPlayerState.Tocando:
                    // The session is updated before StartNotification, so the controller already
                    // reports playing and the notification gets the pause button.
                    UpdatePlaybackState(PlaybackStateCompat.StatePlaying);
                    this.CurrentPlayerState = e;
                    StopForeground(true);
                    notificationManager.CancelAll();
                    StartNotification(true);
                    MonitorarStreamingMetadata();
                    break;
                case MediaPlayerState.Pausado:
                    UpdatePlaybackState(PlaybackStateCompat.StatePaused);
					// Paused is reported to listeners as Parado; CurrentPlayerState never
					// holds Pausado.
					CurrentPlayerState = MediaPlayerState.Parado;
                    StopForeground(true);
                    notificationManager.CancelAll();
                    PararMonitoramentoStreamingMetadata();
                    if (!string.IsNullOrEmpty(StreamingUrl)
                        && System.Uri.IsWellFormedUriString(StreamingUrl, UriKind.RelativeOrAbsolute))
                    {
                        StartNotification(false);
                    }
                    break;
				case MediaPlayerState.Parado:
                    UpdatePlaybackState(PlaybackStateCompat.StateStopped);
                    this.CurrentPlayerState = e;
                    StopForeground(true);
                    notificationManager.CancelAll();
                    PararMonitoramentoStreamingMetadata();
                    break;
            }

            if (CurrentStateChanged != null)
            {
                CurrentStateChanged(this, new PlayerEventArgs(CurrentPlayerState));
            }
        }

        // Raises MediaFailed with null event args, then pauses, which releases the player and
        // sends Parado to state listeners.
        internal void OnPlayerError(string errorMessage)
        {
            if (this.MediaFailed != null)
            {
                this.MediaFailed(this, null);
            }
            Pause();
        } 

        private void OnMusicaAtualizada(NoAr noar)
        {
            if (this.MusicaAtualizada != null)
            {
                this.MusicaAtualizada(this, new AoVivoEventArgs(noar));
            }
        }

        private void OnVolumeChanged(float volume)
        {
            OnVolumeChanged(volume, true);
        }

        // Stores the percent value and, when a player exists, sends it to the current renderer as
        // a fraction, so 10 becomes 0.1. Without a player the value is only stored, and Play
        // applies it to the next renderer.
        private void OnVolumeChanged(float volume, bool invokeChanged)
        {
            this.Volume = volume;

            if (mediaPlayer != null)
            {
                var nVolume = volume / 100.0f;
                mediaPlayer.SendMessage(aRenderer, MediaCodecAudioTrackRenderer.MsgSetVolume, nVolume);
            }
        }
    }
}
