/*
 * Reports a fixed platform name and the device's Android ID from the secure settings, read through
 * the app's content resolver on first use and then cached.
 */
namespace Radio.App.Droid.Plugins.Device
{
	using System;
	using Android.OS;
	using Android.Provider;
    using Android.App;
    using Radio.App.Plugins.Device;

	public class DeviceInfoService : IDeviceInfoService
	{
		readonly Lazy<string> deviceId;

		public DeviceInfoService()
		{
			this.deviceId = new Lazy<string>(() => Settings.Secure.GetString(Android.App.Application.Context.ApplicationContext.ContentResolver, Settings.Secure.AndroidId));
		}

		public string DeviceId
		{
			get { return this.deviceId.Value; }
		}

		public string OSPlatform
		{
			get { return "Android"; }
		}
	}
}
