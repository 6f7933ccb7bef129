using Android.App;
using Android.Content.PM;
using Android.OS;
using Radio.App.ViewModels;

namespace Radio.App.Droid.Views
{
	/// <summary>
	/// Launcher and splash screen. It keeps no history, so leaving it for the player screen (or
	/// another app) ends it.
	/// </summary>
	[Activity(
	Label = "Estação Aurora",
	Theme = "@style/Theme.Splash",
	MainLauncher = true,
	NoHistory = true,
	ScreenOrientation = ScreenOrientation.Portrait)]

public class InitView : BaseView
{
	public new InitViewModel ViewModel
	{
		get { return (InitViewModel)base.ViewModel; }
        set { base.ViewModel = value; }
	}

	protected override async void OnCreate(Bundle bundle)
	{
		base.OnCreate(bundle);

	   	this.SetContentView(Resource.Layout.InitView);

	   	this.InitView();

		await ViewModel.InicializarApp();
	}
}
}
