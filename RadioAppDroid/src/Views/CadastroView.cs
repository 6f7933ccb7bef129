/*
 * Android screen for the sign-up view model; it loads its layout and wires up the shared back
 * button.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Radio.App.ViewModels;

namespace Radio.App.Droid.Views
{
	/// <summary>
	/// Portrait-only sign-up screen.
	/// </summary>
	[Activity(
	Label = "CadastroView",
	Theme = "@style/Theme.Default",
	ScreenOrientation = ScreenOrientation.Portrait)]

public class CadastroView : BaseView
{
	public new Radio.App.ViewModels.CadastroViewModel ViewModel
	{
		get { return (Radio.App.ViewModels.CadastroViewModel)base.ViewModel; }
        set { base.ViewModel = value; }
	}

	protected override void OnCreate(Bundle bundle)
	{
		base.OnCreate(bundle);

	   	// The layout must be set before InitView, which looks for the back button inside it.
	   	this.SetContentView(Resource.Layout.CadastroView);

	   	this.InitView();
	}
}
}
