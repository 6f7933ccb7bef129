/*
 * Android screen for the profile-editing view model; it loads its layout and wires the back button
 * from the base screen.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Radio.App.ViewModels;

namespace Radio.App.Droid.Views
{
	/// <summary>
	/// Portrait-only screen for editing the listener's profile.
	/// </summary>
	[Activity(
	Label = "EditarCadastroView",
	Theme = "@style/Theme.Default",
	ScreenOrientation = ScreenOrientation.Portrait)]

public class EditarCadastroView : BaseView
{
	/// <summary>
	/// Hides the base property with the specific type: the setter goes straight to the base, and
	/// the getter casts, throwing if another view model type is bound.
	/// </summary>
	public new Radio.App.ViewModels.EditarCadastroViewModel ViewModel
	{
		get { return (Radio.App.ViewModels.EditarCadastroViewModel)base.ViewModel; }
        set { base.ViewModel = value; }
	}

	protected override void OnCreate(Bundle bundle)
	{
		base.OnCreate(bundle);

	   	this.SetContentView(Resource.Layout.EditarCadastroView);

	   	this.InitView();
	}
}
}
