using Android.Support.V4.Media.Session;

namespace Radio.App.Droid.Plugins.Media
{
	/// <summary>
	/// Transport controls of the media session (lock screen, headsets) acting on the player
	/// service.
	/// </summary>
	public sealed class MediaSessionCallback : MediaSessionCompat.Callback
	{
		private MediaPlayerServiceBinder binder;

		public MediaSessionCallback(MediaPlayerServiceBinder binder)
		{
			this.binder = binder;
		}

		public override void OnPlay()
		{
			binder.GetMediaPlayerService().Play();
		}

		public override void OnPause()
		{
			binder.GetMediaPlayerService().Pause();
		}

		public override void OnStop()
		{
			binder.GetMediaPlayerService().Stop();
		}
	}
}
