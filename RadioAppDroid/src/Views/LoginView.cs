using Android.App;
using Android.Content.PM;
using Android.OS;
using Radio.App.Droid.Plugins.Social;
using Radio.App.ViewModels;

namespace Radio.App.Droid.Views
{
	/// <summary>
	/// Portrait-only login screen, by e-mail and password or by Facebook.
	/// </summary>
	[Activity(
	Label = "LoginView",
	Theme = "@style/Theme.Default",
	ScreenOrientation = ScreenOrientation.Portrait)]

public class LoginView : BaseView
{
	public new Radio.App.ViewModels.LoginViewModel ViewModel
	{
		get { return (Radio.App.ViewModels.LoginViewModel)base.ViewModel; }
        set { base.ViewModel = value; }
	}

	protected override void OnCreate(Bundle bundle)
	{
		base.OnCreate(bundle);

	   	this.SetContentView(Resource.Layout.LoginView);

	   	this.InitView();

		// The Facebook sign-in page hands its result to this screen's view model.
		FBWebViewAuthActivity.ViewModel = this.ViewModel;
	}
}
}
