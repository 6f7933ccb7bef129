/*
 * Portrait-only terms-of-use screen that inflates its layout and then runs InitView, with a typed
 * view of the base view model.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using Radio.App.ViewModels;
using Radio.App.Plugins.Analytics;

namespace Radio.App.Droid.Views
{
	[Activity(
	Label = "TermosUsoView",
	Theme = "@style/Theme.Default",
	ScreenOrientation = ScreenOrientation.Portrait)]

public class TermosUsoView : BaseView
{
	public TermosUsoView() : base()
	{
            
	}

	public new Radio.App.ViewModels.TermosUsoViewModel ViewModel
	{
		// The cast throws if the base holds another view model type.
		get { return (Radio.App.ViewModels.TermosUsoViewModel)base.ViewModel; }
        set { base.ViewModel = value; }
	}

	protected override void OnCreate(Bundle bundle)
	{
		base.OnCreate(bundle);

	   	this.SetContentView(Resource.Layout.TermosUsoView);

	   	// Called after SetContentView so the layout's views already exist.
	   	this.InitView();
	}
}
}
