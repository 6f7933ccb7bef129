using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Webkit;
using Facebook;
using Radio.App.Plugins.Social;
using Radio.App.ViewModels;

namespace Radio.App.Droid.Plugins.Social
{
	/// <summary>
	/// Facebook's web sign-in in a WebView. When Facebook redirects to the login result page, the
	/// token and the profile it gives are stored in FacebookService and handed to the login
	/// screen's view model, and this screen closes.
	/// </summary>
	[Activity(Label = "Facebook", ScreenOrientation = ScreenOrientation.Portrait)]
	public class FBWebViewAuthActivity : Activity
	{
		const string URL_RESULTADO = "https://www.facebook.com/connect/login_success.html";

		/// <summary>
		/// The login screen that asked for the sign-in; LoginView sets it.
		/// </summary>
		public static LoginViewModel ViewModel { get; set; }

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.FBWebViewAuthActivity);

			var webView = FindViewById<WebView>(Resource.Id.facebookWebView);
			webView.SetWebViewClient(new FacebookWebViewClient(this));
			webView.LoadUrl("https://www.facebook.com/dialog/oauth?client_id=" + Intent.GetStringExtra("AppId")
				+ "&redirect_uri=" + URL_RESULTADO + "&response_type=token&display=touch&scope=" + Intent.GetStringExtra("ExtendedPermissions"));
		}

		/// <summary>
		/// The result page carries access_token in its fragment, or error=access_denied when the
		/// user refused.
		/// </summary>
		private async void ConcluirAutenticacao(string url)
		{
			Finish();

			var uriResposta = new System.Uri(url);
			var valores = (uriResposta.Query.TrimStart('?') + "&" + uriResposta.Fragment.TrimStart('#'))
				.Split('&')
				.Select(p => p.Split(new[] { '=' }, 2))
				.Where(p => p.Length == 2)
				.ToDictionary(p => p[0], p => System.Uri.UnescapeDataString(p[1]));

			var status = StatusAutenticacao.UserCancel;
			FacebookService.AuthToken = null;
			FacebookService.Perfil = null;

			if (valores.TryGetValue("access_token", out var token))
			{
				try
				{
					var me = (IDictionary<string, object>)await new FacebookClient(token).GetTaskAsync("me", new { fields = "id,name,email,gender,birthday" });

					FacebookService.Perfil = new Perfil
					{
						Id = (string)me["id"],
						Nome = (string)me["name"],
						Email = (string)me["email"],
						SexoMasculino = (string)me["gender"] == "male",
						SexoFeminino = (string)me["gender"] == "female",
						DataNascimento = DateTime.ParseExact((string)me["birthday"], "MM/dd/yyyy", CultureInfo.InvariantCulture)
					};
					FacebookService.AuthToken = token;
					status = StatusAutenticacao.Success;
				}
				catch (FacebookApiException)
				{
					status = StatusAutenticacao.ErrorHttp;
				}
			}

			await ViewModel.ContinuarValidacaoAsync(status, uriResposta);
		}

		private class FacebookWebViewClient : WebViewClient
		{
			private readonly FBWebViewAuthActivity activity;

			public FacebookWebViewClient(FBWebViewAuthActivity activity)
			{
				this.activity = activity;
			}

			public override bool ShouldOverrideUrlLoading(WebView view, string url)
			{
				if (!url.StartsWith(URL_RESULTADO, StringComparison.Ordinal))
				{
					return false;
				}

				activity.ConcluirAutenticacao(url);
				return true;
			}
		}
	}
}
