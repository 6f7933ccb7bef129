using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Webkit;
using Radio.App.ViewModels;

namespace Radio.App.Droid.Views
{
	/// <summary>
	/// Portrait-only landing page of a campaign: its WebView loads UrlDestino and reports to the
	/// view model whether the page loaded.
	/// </summary>
	[Activity(
	Label = "LandingView",
	Theme = "@style/Theme.Default",
	ScreenOrientation = ScreenOrientation.Portrait)]

public class LandingView : BaseView
{
	public new Radio.App.ViewModels.LandingViewModel ViewModel
	{
		get { return (Radio.App.ViewModels.LandingViewModel)base.ViewModel; }
        set { base.ViewModel = value; }
	}

	protected override void OnCreate(Bundle bundle)
	{
		base.OnCreate(bundle);

	   	this.SetContentView(Resource.Layout.LandingView);

	   	this.InitView();

		var webView = FindViewById<WebView>(Resource.Id.landingWebView);
		webView.SetWebViewClient(new LandingWebViewClient(ViewModel));
		webView.LoadUrl(ViewModel.UrlDestino);
	}

	private class LandingWebViewClient : WebViewClient
	{
		private readonly LandingViewModel viewModel;
		private bool erro;

		public LandingWebViewClient(LandingViewModel viewModel)
		{
			this.viewModel = viewModel;
		}

		public override void OnPageStarted(WebView view, string url, Bitmap favicon)
		{
			erro = false;
		}

		public override void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
		{
			erro = true;
			viewModel.RegistrarErroUrl(failingUrl, description);
		}

		// A page that failed has its error reported instead of a successful load.
		public override void OnPageFinished(WebView view, string url)
		{
			if (!erro)
			{
				viewModel.RegistrarUrl(url);
			}
		}
	}
}
}
