/*
 * Activity for SobreView. On creation it fills the view model's Versao with the installed
 * package's version name and TemaUrl with a fixed image address. On every start it turns link text
 * in SiteTextView into tappable links.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text.Util;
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
	Label = "SobreView",
	Theme = "@style/Theme.Default",
	ScreenOrientation = ScreenOrientation.Portrait)]

public class SobreView : BaseView
{
	public SobreView() : base()
	{
            
	}

	public new Radio.App.ViewModels.SobreViewModel ViewModel
	{
		get { return (Radio.App.ViewModels.SobreViewModel)base.ViewModel; }
        set { base.ViewModel = value; }
	}

	protected override void OnCreate(Bundle bundle)
	{
		base.OnCreate(bundle);

	   	this.SetContentView(Resource.Layout.SobreView);

	    	this.ViewModel.Versao = this.ApplicationContext.PackageManager.GetPackageInfo(this.ApplicationContext.PackageName, 0).VersionName;

		this.ViewModel.TemaUrl = "http://api.radio.example/assets/TEMA_SOBRE.jpg";
	}

	protected override void OnStart()
	{
		base.OnStart();

		// Runs in OnStart, so it is applied each time the screen becomes visible; MatchOptions.All
		// links every pattern type Linkify recognises, such as web addresses, email addresses and
		// phone numbers.
		Linkify.AddLinks(this.FindViewById<TextView>(Resource.Id.SiteTextView), MatchOptions.All);
	}
        	
}
}
