/*
 * Turns ExoPlayer callbacks for one MediaPlayer into MediaPlayerState updates, retries failed
 * playback and measures listening time. A start time is stamped when playback becomes Ready. It is
 * closed into a list of whole seconds on Buffering or when totals are counted. On Ended the
 * segments are summed, cleared and sent through the app service. Errors go to analytics and
 * trigger a pause/play restart.
 */
using System;
using System.Collections.Generic;
using Com.Google.Android.Exoplayer;
using System.Threading.Tasks;
using MvvmCross.Platform;
using Radio.App.Plugins.Analytics;
using Radio.App.Plugins.Media;
using Radio.App.Exception;

namespace Radio.App.Droid.Plugins.Media
{
	sealed class MediaPlayerListener : Java.Lang.Object, IExoPlayerListener
	{
		/// <summary>
		/// Holds a value only while a listening segment is open, from Ready until Buffering or
		/// counting closes it.
		/// </summary>
		DateTime? _startPlayingDate;
		/// <summary>
		/// Closed segment lengths in whole seconds, summed and emptied by
		/// ContabilizarTempoTotalAudio.
		/// </summary>
		List<int> _listaTempoTotalAudicao = new List<int>();
	    /// <summary>
	    /// Consecutive restarts since playback last reached Ready.
	    /// </summary>
	    private int _restartAttempts = 0;

		private MediaPlayer player;
        private Services.IAppService _service;

		public MediaPlayerListener(MediaPlayer mp)
		{
			player = mp;
            _service = MvvmCross.Platform.Mvx.Resolve<Services.IAppService>();
		}

		public void OnPlayWhenReadyCommitted()
		{
			return;
		}

		public void OnPlayerError(ExoPlaybackException p0)
		{

			var analytics = Mvx.Resolve<IAnalyticsService>();
            var exception = new AppException(p0.Message)
            {
                Source = p0.Source,
                StackTrace = p0.StackTrace
            };
            analytics.SendException("MAIN-VIEW-MEDIAPLAYER-ONERROR", exception);

            // Counter values 0 to 3 each allow a restart, so four are tried; the fifth consecutive
            // error resets the counter and hands the message to the player.
            if (_restartAttempts > 3)
            {
                _restartAttempts = 0;
                player.OnPlayerError(p0.Message);
                return;
		    }
		    _restartAttempts++;
            player.Pause();
            player.Play();


		}

		public void OnPlayerStateChanged(bool playWhenReady, int playbackState)
		{
			switch (playbackState)
			{
                case ExoPlayer.StateBuffering:

                    if (_startPlayingDate.HasValue)
					{
						// The cast truncates, so a 90.7 second segment is stored as 90.
						_listaTempoTotalAudicao.Add((int)(DateTime.Now - _startPlayingDate)?.TotalSeconds);
					}

                    _startPlayingDate = null;
                    player.OnStateChanged(MediaPlayerState.Buffering);
					break;
                case ExoPlayer.StateEnded:
                    player.OnStateChanged(MediaPlayerState.Encerrado);
                    ContabilizarTempoTotalAudio();
                    break;
				case ExoPlayer.StatePreparing:
                    player.OnStateChanged(MediaPlayerState.Buffering);
                    break;
            	case ExoPlayer.StateReady:
                    // Reaching Ready ends an error streak, so the full retry budget is available
                    // again.
                    _restartAttempts = 0;
                    _startPlayingDate = DateTime.Now;
	                player.OnStateChanged(MediaPlayerState.Tocando);
					break;
                default:
                    break;
			}
		}

        public async Task ContabilizarTempoTotalAudio()
        {
            // Closes a segment still open at the end, so time up to now is counted too.
            if (_startPlayingDate.HasValue)
            {
                _listaTempoTotalAudicao.Add((int)(DateTime.Now - _startPlayingDate)?.TotalSeconds);
                _startPlayingDate = null;
            }

            int tempoTotalAudicao = 0;

            foreach (var tempo in _listaTempoTotalAudicao)
            {
                tempoTotalAudicao += tempo;
            }

            // Emptied before the service call, so each segment is counted once even if the call
            // fails.
            _listaTempoTotalAudicao.Clear();

            var response = await _service.ContabilizarAudicaoAsync(tempoTotalAudicao, System.Threading.CancellationToken.None);
            if (!response.EhSucesso)
            {
                if (response.Error != null)
                    Mvx.Resolve<IAnalyticsService>().SendException("CONTABILIZAR-TEMPO-TOTAL-AUDIO", response.Error);
                else if (response.Mensagem != null && !string.IsNullOrEmpty(response.Mensagem.Interno))
                    Mvx.Resolve<IAnalyticsService>().SendException("CONTABILIZAR-TEMPO-TOTAL-AUDIO", new AppException(string.Concat("SERVER ERROR: ", response.Mensagem.Interno)));
            }
        }
    }
}
