// Stand-in for the ExoPlayer binding (not served by any registry here): no sound is made. Prepare
// with PlayWhenReady reports Preparing, then opens the stream URI over HTTP and reports Ready once
// it answers (reading and dropping its bytes), Ended when the stream ends, or OnPlayerError when it
// can't be had; Stop and Release close it. The stream is read off the main thread; listeners are
// called on the thread that made the player.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Com.Google.Android.Exoplayer.Extractor;

namespace Com.Google.Android.Exoplayer
{
    public static class ExoPlayer
    {
        public const int StateIdle = 1;
        public const int StatePreparing = 2;
        public const int StateBuffering = 3;
        public const int StateReady = 4;
        public const int StateEnded = 5;
    }

    public interface IExoPlayerListener
    {
        void OnPlayWhenReadyCommitted();

        void OnPlayerError(ExoPlaybackException p0);

        void OnPlayerStateChanged(bool playWhenReady, int playbackState);
    }

    public class ExoPlaybackException : System.Exception
    {
        public ExoPlaybackException(string message) : base(message)
        {
        }
    }

    public interface IExoPlayer
    {
        int PlaybackState { get; }

        bool PlayWhenReady { get; set; }

        void AddListener(IExoPlayerListener listener);

        void RemoveListener(IExoPlayerListener listener);

        void Prepare(params TrackRenderer[] renderers);

        void SendMessage(TrackRenderer target, int messageType, object message);

        void Stop();

        void Release();
    }

    public static class ExoPlayerFactory
    {
        /// <summary>
        /// rendererCount is ignored in this stub; every call gives a new Reprodutor.
        /// </summary>
        public static IExoPlayer NewInstance(int rendererCount)
        {
            return new Reprodutor();
        }
    }

    public abstract class TrackRenderer : Java.Lang.Object
    {
    }

    public class MediaCodecSelector : Java.Lang.Object
    {
        public static readonly MediaCodecSelector Default = new MediaCodecSelector();
    }

    public class MediaCodecAudioTrackRenderer : TrackRenderer
    {
        public const int MsgSetVolume = 1;

        /// <summary>
        /// mediaCodecSelector is ignored and only the source is kept; no decoder runs in this stub.
        /// </summary>
        public MediaCodecAudioTrackRenderer(ExtractorSampleSource source, MediaCodecSelector mediaCodecSelector)
        {
            Fonte = source;
        }

        internal ExtractorSampleSource Fonte { get; private set; }

        /// <summary>
        /// From 0 to 1, as the app sends it.
        /// </summary>
        public float Volume { get; internal set; } = 1f;
    }

    /// <summary>
    /// The player; Tocando is the one that plays now, which the device shows.
    /// </summary>
    public sealed class Reprodutor : IExoPlayer
    {
        private static readonly HttpClient _http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private readonly List<IExoPlayerListener> _ouvintes = new List<IExoPlayerListener>();
        private readonly SynchronizationContext _contexto = SynchronizationContext.Current ?? new SynchronizationContext();
        private CancellationTokenSource _cancelamento;
        private MediaCodecAudioTrackRenderer _renderer;
        private bool _playWhenReady;
        private bool _aberto;

        public static Reprodutor Tocando { get; private set; }

        public int PlaybackState { get; private set; } = ExoPlayer.StateIdle;

        public string Uri
        {
            get { return _renderer?.Fonte.Uri.ToString(); }
        }

        public float Volume
        {
            get { return _renderer?.Volume ?? 1f; }
        }

        public bool PlayWhenReady
        {
            get { return _playWhenReady; }
            set
            {
                _playWhenReady = value;
                if (_aberto)
                    Mudar(ExoPlayer.StateReady);
            }
        }

        public void AddListener(IExoPlayerListener listener)
        {
            if (!_ouvintes.Contains(listener))
                _ouvintes.Add(listener);
        }

        public void RemoveListener(IExoPlayerListener listener)
        {
            _ouvintes.Remove(listener);
        }

        public void Prepare(params TrackRenderer[] renderers)
        {
            _renderer = renderers.OfType<MediaCodecAudioTrackRenderer>().First();
            _cancelamento = new CancellationTokenSource();
            Mudar(ExoPlayer.StatePreparing);
            var uri = _renderer.Fonte.Uri.ToString();
            var cancelamento = _cancelamento.Token;
            Task.Run(() => AbrirAsync(uri, cancelamento));
        }

        public void SendMessage(TrackRenderer target, int messageType, object message)
        {
            // Only a volume message to the audio renderer is acted on, by storing the value; the
            // library hands every message to its target renderer, while this stub drops the rest.
            if (target is MediaCodecAudioTrackRenderer renderer && messageType == MediaCodecAudioTrackRenderer.MsgSetVolume)
                renderer.Volume = Convert.ToSingle(message);
        }

        public void Stop()
        {
            // Going idle here calls no listener, where the library reports the change to idle
            // through OnPlayerStateChanged.
            _cancelamento?.Cancel();
            _aberto = false;
            PlaybackState = ExoPlayer.StateIdle;
            if (Tocando == this)
                Tocando = null;
        }

        public void Release()
        {
            Stop();
            _ouvintes.Clear();
        }

        private async Task AbrirAsync(string uri, CancellationToken cancelamento)
        {
            try
            {
                using (var resposta = await _http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancelamento))
                {
                    resposta.EnsureSuccessStatusCode();
                    using (var fluxo = await resposta.Content.ReadAsStreamAsync(cancelamento))
                    {
                        Avisar(() =>
                        {
                            _aberto = true;
                            Tocando = this;
                            if (_playWhenReady)
                                Mudar(ExoPlayer.StateReady);
                        }, cancelamento);

                        var buffer = new byte[8192];
                        while (await fluxo.ReadAsync(buffer, 0, buffer.Length, cancelamento) > 0)
                        {
                        }
                    }
                }
                Avisar(() => Mudar(ExoPlayer.StateEnded), cancelamento);
            }
            catch (OperationCanceledException)
            {
            }
            catch (System.Exception e)
            {
                Avisar(() =>
                {
                    PlaybackState = ExoPlayer.StateIdle;
                    foreach (var ouvinte in _ouvintes.ToList())
                        ouvinte.OnPlayerError(new ExoPlaybackException(e.Message) { Source = uri });
                }, cancelamento);
            }
        }

        private void Avisar(Action acao, CancellationToken cancelamento)
        {
            _contexto.Post(_ =>
            {
                if (!cancelamento.IsCancellationRequested)
                    acao();
            }, null);
        }

        private void Mudar(int estado)
        {
            PlaybackState = estado;
            foreach (var ouvinte in _ouvintes.ToList())
                ouvinte.OnPlayerStateChanged(_playWhenReady, estado);
        }
    }
}

namespace Com.Google.Android.Exoplayer.Extractor
{
    public interface IExtractor
    {
    }

    public class ExtractorSampleSource : Java.Lang.Object
    {
        /// <summary>
        /// Only the URI is kept; the data source, allocator, buffer size and extractors are
        /// ignored.
        /// </summary>
        public ExtractorSampleSource(global::Android.Net.Uri uri, Upstream.DefaultUriDataSource dataSource, Upstream.DefaultAllocator allocator, int requestedBufferSize, params IExtractor[] extractors)
        {
            Uri = uri;
        }

        public global::Android.Net.Uri Uri { get; private set; }
    }
}

namespace Com.Google.Android.Exoplayer.Upstream
{
    public class DefaultAllocator : Java.Lang.Object
    {
        public DefaultAllocator(int individualAllocationSize)
        {
        }
    }

    public class DefaultUriDataSource : Java.Lang.Object
    {
        public DefaultUriDataSource(Context context, string userAgent)
        {
        }
    }
}

namespace Com.Google.Android.Exoplayer.Util
{
    public static class ExoPlayerUtil
    {
        public static string GetUserAgent(Context context, string applicationName)
        {
            // A fixed string from the application name alone; the library's agent also carries the
            // app's version name and the Android release.
            return applicationName + " (Linux;Android) ExoPlayerLib";
        }
    }
}
