/*
 * Activity for PoliticaPrivacidadeView that sets its layout, calls InitView, and then replaces the
 * view model's Texto with the plain text of the HTML it held.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using Radio.App.ViewModels;

namespace Radio.App.Droid.Views
{
	[Activity(
	Label = "PoliticaPrivacidadeView",
	Theme = "@style/Theme.Default",
	ScreenOrientation = ScreenOrientation.Portrait)]

public class PoliticaPrivacidadeView : BaseView
{
	public PoliticaPrivacidadeView() : base()
	{
            
	}

	public new Radio.App.ViewModels.PoliticaPrivacidadeViewModel ViewModel
	{
		get { return (Radio.App.ViewModels.PoliticaPrivacidadeViewModel)base.ViewModel; }
        set { base.ViewModel = value; }
	}

	protected override void OnCreate(Bundle bundle)
	{
		base.OnCreate(bundle);

	   	this.SetContentView(Resource.Layout.PoliticaPrivacidadeView);

	   	this.InitView();

		// Html.FromHtml drops the tags and decodes entities, and ToString keeps only the text, so
		// any formatting is lost.
		this.ViewModel.Texto = Html.FromHtml(this.ViewModel.Texto).ToString();
	}
}
}
