/*
 * Android screen that shows the campaign view model's layout and hooks up the shared back button.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Radio.App.ViewModels;

namespace Radio.App.Droid.Views
{
	/// <summary>
	/// Portrait-only list of campaign notifications.
	/// </summary>
	[Activity(
	Label = "CampanhaView",
	Theme = "@style/Theme.Default",
	ScreenOrientation = ScreenOrientation.Portrait)]

public class CampanhaView : BaseView
{
	public new Radio.App.ViewModels.CampanhaViewModel ViewModel
	{
		// Reading throws InvalidCastException if a view model of any other type is bound.
		get { return (Radio.App.ViewModels.CampanhaViewModel)base.ViewModel; }
        set { base.ViewModel = value; }
	}

	protected override void OnCreate(Bundle bundle)
	{
		base.OnCreate(bundle);

	   	this.SetContentView(Resource.Layout.CampanhaView);

	   	this.InitView();
	}
}
}
