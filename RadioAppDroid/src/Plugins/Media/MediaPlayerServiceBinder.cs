/*
 * Binder that hands a bound client the MediaPlayer instance it was constructed with.
 */
using Android.OS;

namespace Radio.App.Droid.Plugins.Media
{
	public sealed class MediaPlayerServiceBinder : Binder
	{
		private MediaPlayer service;

		public MediaPlayerServiceBinder(MediaPlayer service)
		{
			this.service = service;
		}

		public MediaPlayer GetMediaPlayerService()
		{
			return service;
		}


	}
}
