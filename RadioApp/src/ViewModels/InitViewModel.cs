/*
 * Drives the splash stage: Start sends the screen view and begins a location watch whose first fix
 * is stored in Sessao. InicializarApp then either shows the review invite, once more than 11 days
 * have passed, or opens a server session. The session reply picks the next step: a fixed panel for
 * no communication, server errors or a pending update, or else navigation to MainViewModel and,
 * when AppInitializer.Args is set, LandingViewModel. The panel's two buttons are routed by
 * comparing TextoMensagem with the text constants, so each constant also identifies the panel. The
 * static _init flag is set once that navigation has run, and later InicializarApp calls then skip
 * straight to navigation.
 */
using Acr.Settings;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Location;
using Radio.App.Exception;
using Radio.App.Model;
using Radio.App.Plugins.Analytics;
using Radio.App.Plugins.Store;
using Radio.App.Services;
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Radio.App.ViewModels
{
	[ DataContract ]
	public class InitViewModel : SimpleViewModel
	{
		/// <summary>
		/// Holds a date string rather than a count: the day the review invite was last shown or
		/// first recorded, written by Extensions.ParseToString and read back by
		/// Extensions.TryParseToDate.
		/// </summary>
		const string START_COUNTER_KEY = "APP-START-COUNTER";
		/// <summary>
		/// Counts, as a string, the successful session starts that reported a pending update; 1
		/// selects the optional prompt, 2 or more the mandatory one.
		/// </summary>
		const string NOT_UPDATED_COUNTER_KEY = "APP-NOT-UPDATED-COUNTER";
		const string PUSH_BACK_SERVICE_KEY = "USR-AWAY";

		/// <summary>
		/// These texts are shown to the user and also compared against TextoMensagem in both panel
		/// button handlers, so editing one changes which branch a button takes.
		/// </summary>
		const string TEXTO_ATUALIZACAO_OBRIGATORIA = "Temos uma atualização para o app. Por favor, atualize para continuar.";
		const string TEXTO_ATUALIZACAO_DISPONIVEL = "Temos uma atualização para o app. Atualizar agora?";
		const string TEXTO_CONVITE_AVALIACAO = "Ta curtindo? Deixe sua opinião sobre essa versão do app.";
		const string TEXTO_SEM_COMUNICACAO = "Estamos sem comunicação com o servidor.";
		const string TEXTO_ERRO_INTERNO = "Houve um erro interno e o aplicativo precisará ser reiniciado.";

		/// <summary>
		/// Static, so it outlives this instance: after ExecutarFinalizarInicializacao has run, any
		/// later InicializarApp in the same process navigates directly.
		/// </summary>
		static bool _init;

		DateTime _beginInit;

		private IAppService _appService;
		private IAnalyticsService _analytics;
		private IMvxLocationWatcher _locationService;

		private AdBanner _banner;
		private bool _quitting;

		public InitViewModel ()
		{
			_appService = Mvx.Resolve<IAppService> ();
			_analytics = Mvx.Resolve<IAnalyticsService> ();
		}

		[ DataMember ]
		public AdBanner Banner {
			get { return _banner; }
			set { SetProperty (ref _banner, value); }
		}

		[ DataMember ]
		public bool Quitting {
			get { return _quitting; }
			set { SetProperty (ref _quitting, value); }
		}

		public override void Start ()
		{
			_analytics.SendView ("APP/SPLASH");

			_locationService = Mvx.Resolve<IMvxLocationWatcher> ();

			// A watcher that is already running is not started again; OnLocation and OnError both
			// stop it, so the watch lasts only until the first fix or error.
			if (!_locationService.Started) {
				var location = new MvxLocationOptions ();
				location.Accuracy = MvxLocationAccuracy.Fine;
				location.TimeBetweenUpdates = TimeSpan.FromSeconds (10);

				_locationService.Start (location, OnLocation, OnError);
			}
		}

		private void OnLocation (MvxGeoLocation location)
		{
			// These coordinates are sent later by IniciarSessaoAsync and by the login calls; if no
			// fix has arrived by then, whatever Sessao already holds is sent.
			Sessao.Latitude = location.Coordinates.Latitude;
			Sessao.Longitude = location.Coordinates.Longitude;

			_locationService.Stop ();
		}

		public async Task InicializarApp ()
		{
			if (!_init) {
				_beginInit = DateTime.Now;

				// AvaliarApp returns true only when it has shown the review invite; the session
				// start then waits for that panel's buttons, and its cancel button runs
				// ExecutarSemAvaliar.
				var avaliado = AvaliarApp ();

				if (avaliado == false) {
					await ExecutarSemAvaliar ();
				}
			} else if (!string.IsNullOrEmpty (AppInitializer.Args)) {
				ShowViewModel<LandingViewModel> (new { parametro = AppInitializer.Args });
			} else {
				ShowViewModel<MainViewModel> ();
			}
		}

		private void OnError (MvxLocationError error)
		{
			_locationService.Stop ();

			// The error code is matched by its name text; any other code is reported as an
			// exception rather than as an event.
			if (error.Code.ToString () == "ServiceUnavailable") {
				_analytics.SendEvent ("APP", "INIT", "GEO-SERVICE-UNAVAILABLE");
			} else if (error.Code.ToString () == "PositionUnavailable") {
				_analytics.SendEvent ("APP", "INIT", "GEO-POSITION-UNAVAILABLE");
			} else {
				_analytics.SendException ("INT-VIEW-LOCATION", new System.Exception ("Seen location error " + error.Code), false);
			}

			Mvx.Error ("Seen location error {0}", error.Code);
		}

		private void ConvidarParaAtualizar ()
		{
			// Example: with no stored value the counter goes from 0 to 1 and the optional text is
			// shown. The next start with an update still pending reads 1, stores 2 and shows the
			// mandatory text. An unparsable value leaves the counter at 0.
			int counter = 0;
			var appSettings = Mvx.Resolve<ISettings> ();
			if (appSettings.Contains (NOT_UPDATED_COUNTER_KEY)) {
				int.TryParse (appSettings.Get<string> (NOT_UPDATED_COUNTER_KEY), out counter);
			}
			counter++;
			appSettings.Set<string> (NOT_UPDATED_COUNTER_KEY, counter.ToString ());

			if (counter < 2) {
				ExibirPainelFixo (TEXTO_ATUALIZACAO_DISPONIVEL, "depois", "sim");
			} else {
				ExibirPainelFixo (TEXTO_ATUALIZACAO_OBRIGATORIA, "depois", "sim");
			}
		}

		private bool AvaliarApp ()
		{
			// A cancelled token returns false, so InicializarApp goes on to ExecutarSemAvaliar,
			// which receives the same token.
			if (TaskToken.IsCancellationRequested) {
				return false;
			}

			DateTime lastTime = DateTime.Now.Date;

			var appSettings = Mvx.Resolve<ISettings> ();

			try {

				if (appSettings.Contains (START_COUNTER_KEY)) {
					// Example: a stored date of the 1st and today the 13th give 12 days, so the
					// invite is shown and the stored date is reset to today. On the 12th (11 days)
					// nothing happens. An unparsable stored value is left as it is, and the method
					// returns false.
					if (Extensions.TryParseToDate (appSettings.Get<string> (START_COUNTER_KEY), out lastTime) && (DateTime.Now.Date - lastTime).Days > 11) {
						ExibirPainelFixo (TEXTO_CONVITE_AVALIACAO, "depois", "sim");
						appSettings.Remove (START_COUNTER_KEY);
						appSettings.Set (START_COUNTER_KEY, Extensions.ParseToString (DateTime.Now.Date));
						return true;
					}
				} else {
					// The first start only records today, so the invite cannot appear until 12
					// days later.
					appSettings.Set (START_COUNTER_KEY, Extensions.ParseToString (DateTime.Now.Date));
				}

			} catch (System.Exception ex) {
				// Any settings or parse failure is reported and the stored date restarts from
				// today, so initialization goes on without the invite.
				_analytics.SendException ("INIT-VIEW-CONVITE-PARA-AVALIAR-APP", ex, false);
				appSettings.Remove (START_COUNTER_KEY);
				appSettings.Set (START_COUNTER_KEY, Extensions.ParseToString (DateTime.Now.Date));
			}

			return false;
		}

		public async Task ExecutarSemAvaliar ()
		{
			var resposta = await _appService.IniciarSessaoAsync (
				               Sessao.AppMajor, Sessao.AppMinor, Sessao.AppBuild, Sessao.AppRevision,
				               Sessao.UsuarioFace, Sessao.Usuario, Sessao.Senha, Sessao.Latitude, Sessao.Longitude, TaskToken);

			// A null reply is treated as no communication with the server; both buttons of that
			// panel close the app.
			if (resposta == null) {

				ExibirPainelFixo (TEXTO_SEM_COMUNICACAO, "fechar");

				_analytics.SendEvent ("APP", "INIT", "INICIALIZAR-APP-INICIAR-SESSAO-NULL");

			} else if (!resposta.EhSucesso) {

				// Without a server message the generic internal-error panel is shown, and its
				// cancel button closes the app.
				if (resposta.Mensagem == null) {
					ExibirPainelFixo (TEXTO_ERRO_INTERNO, "fechar");
					if (resposta.Error != null) {
						_analytics.SendException ("INITVIEW-EXECUTARSEMAVALIAR", resposta.Error, true);
					}
				} else {
					ExibirPainelFixo (resposta.Mensagem.Texto, "fechar");

					if (resposta.Error != null) {
						_analytics.SendException ("INITVIEW-EXECUTARSEMAVALIAR", resposta.Error, true);
						_analytics.SendEvent ("APP", "INIT", "INICIALIZAR-APP-TEM-ATUAILZACAO-SERVER-ERROR");
					} else if (!string.IsNullOrEmpty (resposta.Mensagem.Interno)) {
						_analytics.SendException ("INITVIEW-EXECUTARSEMAVALIAR", new AppException (resposta.Mensagem.Interno), true);
						_analytics.SendEvent ("APP", "INIT", "INICIALIZAR-APP-TEM-ATUAILZACAO-SERVER-ERROR");
					}
				}

			} else {
				// The token and radio info are stored before the update check, so they are set
				// even when the update prompt is shown.
				Sessao.Token = resposta.Detalhe.Token;
				Sessao.Radio = _appService.AtualizarInfoRadio (resposta.Detalhe);

				if (resposta.Detalhe.TemAtualizacao) {

					ConvidarParaAtualizar ();

				} else {

					// A start with no update pending clears the counter, so a later update
					// starts again as optional.
					var appSettings = Mvx.Resolve<ISettings> ();
					if (appSettings.Contains (NOT_UPDATED_COUNTER_KEY)) {
						appSettings.Remove (NOT_UPDATED_COUNTER_KEY);
					}

					ExecutarFinalizarInicializacao ();
				}
			}
		}

		private void ExecutarFinalizarInicializacao ()
		{
			// MainViewModel is shown first so that, when AppInitializer.Args is set,
			// LandingViewModel opens after it.
			ShowViewModel<MainViewModel> ();

			if (!string.IsNullOrEmpty (AppInitializer.Args)) {
				ShowViewModel<LandingViewModel> (new { parametro = AppInitializer.Args });
			}
			_init = true;
		}

		async void ExecutarAvaliarAplicativo ()
		{
			var appSettings = Mvx.Resolve<ISettings> ();
			// A store app id kept in settings takes precedence over the one Sessao already holds.
			if (appSettings.Contains ("ITUNES-APPID")) {
				Sessao.AppId = appSettings.Get<string> ("ITUNES-APPID");
			}

			_analytics.SendEvent ("APP", "INIT", "EXECUTAR-AVALIAR-APLICATIVO");

			await Mvx.Resolve<IStoreService> ().ReviewAppAsync (Sessao.AppId);
		}

		async void ExecutarAtualizarAplicativo ()
		{
			_analytics.SendEvent ("APP", "INIT", "EXECUTAR-ATUALIZAR-APLICATIVO");

			await Mvx.Resolve<IStoreService> ().GotoStoreAsync (Sessao.AppId);

			// The app closes after the store opens, for optional and mandatory updates alike.
			CloseApp ();
		}

		protected override async void ExecutarPainelBotaoCancelar ()
		{
			// Cancel button: the dead-end panels close the app, and a declined optional update
			// continues into the app. Declining the review invite falls through to the session
			// start unless Quitting is set.
			if (TextoMensagem == TEXTO_SEM_COMUNICACAO || TextoMensagem == TEXTO_ERRO_INTERNO || TextoMensagem == TEXTO_ATUALIZACAO_OBRIGATORIA) {

				CloseApp ();

			} else if (TextoMensagem == TEXTO_ATUALIZACAO_DISPONIVEL) {

				ExecutarFinalizarInicializacao ();

			} else if (Quitting) {
				CloseApp ();
			} else {
				await ExecutarSemAvaliar ();
			}

			base.ExecutarPainelBotaoCancelar ();
		}

		protected override void ExecutarPainelBotaoContinuar ()
		{
			// Continue button: update panels open the store and the no-communication panel closes
			// the app. Any other text, such as the review invite, opens the store review.
			if (TextoMensagem == TEXTO_ATUALIZACAO_DISPONIVEL || TextoMensagem == TEXTO_ATUALIZACAO_OBRIGATORIA) {

				ExecutarAtualizarAplicativo ();

			} else if (TextoMensagem == TEXTO_SEM_COMUNICACAO) {

				CloseApp ();

			} else {

				ExecutarAvaliarAplicativo ();

			}

			base.ExecutarPainelBotaoContinuar ();
		}

		private void CloseApp ()
		{
			this.Close (this);

		}
	}
}
