/*
 * Hooks the app into MvvmCross on Android. CreateApp reads the installed package's name and
 * version to build the core application object. InitializeLastChance then fills the container with
 * one Android implementation for each service interface.
 */
using System;
using Android.Content;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Platform;
using MvvmCross.Platform;
using MvvmCross.Plugins.Location;
using MvvmCross.Plugins.Location.Droid;
using Radio.App.Droid.Plugins.Analytics;
using Radio.App.Droid.Plugins.Device;
using Radio.App.Droid.Plugins.Network;
using Radio.App.Droid.Plugins.Notification;
using Radio.App.Droid.Plugins.Social;
using Radio.App.Droid.Plugins.Store;
using Radio.App.Plugins.Analytics;
using Radio.App.Plugins.Device;
using Radio.App.Plugins.Network;
using Radio.App.Plugins.Notification;
using Radio.App.Plugins.Social;
using Radio.App.Plugins.Store;

namespace Radio.App.Droid
{
	/// <summary>
	/// Builds the core for this app (its package as the app id, its secret with the web service,
	/// the version from the manifest) and registers the Android services the core resolves.
	/// </summary>
	public class Setup : MvxAndroidSetup
	{
		const string SEGREDO_APP = "8d1e6c2a4b7f4e0c9a3d5f1b2c7e9a04";

		public Setup(Context applicationContext) : base(applicationContext)
		{
		}

		protected override MvxApplication CreateApp()
		{
			var versao = new Version(ApplicationContext.PackageManager.GetPackageInfo(ApplicationContext.PackageName, 0).VersionName);

			return new AppInitializer(null, ApplicationContext.PackageName, SEGREDO_APP,
				(ushort)versao.Major, (ushort)versao.Minor, (ushort)versao.Build, (ushort)versao.Revision);
		}

		protected override void InitializeLastChance()
		{
			// Each service is created here once, and every later resolve gets that same instance.
			Mvx.RegisterSingleton<IDeviceInfoService>(new DeviceInfoService());
			Mvx.RegisterSingleton<INetworkService>(new NetworkService());
			Mvx.RegisterSingleton<IStoreService>(new StoreService());
			Mvx.RegisterSingleton<IFacebookService>(new FacebookService());
			Mvx.RegisterSingleton<IPushNotificationService>(new PushNotificationService());
			Mvx.RegisterSingleton<ILocalNotificationService>(new LocalNotificationService());
			Mvx.RegisterSingleton<IMvxLocationWatcher>(new MvxAndroidLocationWatcher());
			Mvx.RegisterSingleton<IAnalyticsService>(new AnalyticsService());
		}
	}
}
