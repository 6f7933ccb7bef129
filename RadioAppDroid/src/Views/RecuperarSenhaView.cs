/*
 * Activity for RecuperarSenhaView, fixed to portrait: OnCreate sets its layout and then calls
 * InitView, and the ViewModel property re-exposes the base view model cast to
 * RecuperarSenhaViewModel.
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
	Label = "RecuperarSenhaView",
	Theme = "@style/Theme.Default",
	ScreenOrientation = ScreenOrientation.Portrait)]

public class RecuperarSenhaView : BaseView
{
	public RecuperarSenhaView() : base()
	{
            
	}

	public new Radio.App.ViewModels.RecuperarSenhaViewModel ViewModel
	{
		get { return (Radio.App.ViewModels.RecuperarSenhaViewModel)base.ViewModel; }
        set { base.ViewModel = value; }
	}

	protected override void OnCreate(Bundle bundle)
	{
		base.OnCreate(bundle);

	   	// Set before InitView, so anything InitView looks up is found in this layout.
	   	this.SetContentView(Resource.Layout.RecuperarSenhaView);

	   	this.InitView();
	}
}
}
