/*
 * Handles sign-in by e-mail and password or through Facebook, stores the result in the shared
 * Sessao and then leaves for the screen chosen by Destino. On success both paths run in the same
 * order: authenticate, save the token and identity in Sessao, fetch the listener profile with
 * IOuvinteService.ObterAsync, then call ExecutarVoltar and Continuar. The Facebook path first gets
 * an access token and profile and registers or links the listener through IncluirFacebookAsync.
 * Only then does it log in by Facebook id. Init receives Destino before Start, which either
 * launches Facebook authentication or, for a session that is already authenticated, moves on after
 * a short delay.
 */
using Acr.Settings;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Newtonsoft.Json;
using Radio.App.Model;
using Radio.App.Plugins.Analytics;
using Radio.App.Plugins.Social;
using Radio.App.Services;
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Radio.App.ViewModels
{
	[ DataContract ]
	public class LoginViewModel : SimpleViewModel
	{
		/// <summary>
		/// The menu entry that asked for login; Continuar navigates to it after success, and
		/// MenuItem.Facebook makes Start begin Facebook authentication.
		/// </summary>
		private MenuItem _destino;
		private string _usuario;
		private string _senha;
		private MvxCommand _fazerLoginCommand;
		private MvxCommand _fazerCadastroCommand;
		private MvxCommand _recuperarSenhaCommand;
		private MvxCommand _fazerLoginFacebookCommand;
		private MvxCommand<object> _fazerLoginFacebookCommandEx;

		public LoginViewModel ()
		{
		}

		[ DataMember ]
		public MenuItem Destino {
			get { return _destino; }
			set { SetProperty (ref _destino, value); }
		}

		[ DataMember ]
		public string Usuario {
			get { return _usuario; }
			set { SetProperty (ref _usuario, value); }
		}

		[ DataMember ]
		public string Senha {
			get { return _senha; }
			set { SetProperty (ref _senha, value); }
		}

		[ DataMember ]
		public bool UsuarioEstaLogado {
			get { return Sessao.EstaAutenticado; }
		}

		/// <summary>
		/// Each command is created on first read and cached, so every binding gets the same
		/// instance.
		/// </summary>
		public MvxCommand FazerLogin {
			get {
				_fazerLoginCommand = _fazerLoginCommand ?? new MvxCommand (ExecutarFazerLogin);
				return _fazerLoginCommand;
			}
		}

		public MvxCommand FazerLoginFacebook {
			get {
				_fazerLoginFacebookCommand = _fazerLoginFacebookCommand ?? new MvxCommand (ExecutarFazerLoginFacebook);
				return _fazerLoginFacebookCommand;
			}
		}

		/// <summary>
		/// A variant that passes its command parameter through to IniciarAutenticacao.
		/// </summary>
		public MvxCommand<object> FazerLoginFacebookEx {
			get {
				_fazerLoginFacebookCommandEx = _fazerLoginFacebookCommandEx ?? new MvxCommand<object> (ExecutarFazerLoginFacebook);
				return _fazerLoginFacebookCommandEx;
			}
		}

		public MvxCommand FazerCadastro {
			get {
				_fazerCadastroCommand = _fazerCadastroCommand ?? new MvxCommand (ExecutarNavegarTelaCadastro);
				return _fazerCadastroCommand;
			}
		}

		public MvxCommand RecuperarSenha {
			get {
				_recuperarSenhaCommand = _recuperarSenhaCommand ?? new MvxCommand (ExecutarRecuperarSenha);
				return _recuperarSenhaCommand;
			}
		}

		private void ExecutarRecuperarSenha ()
		{
			ShowViewModel<RecuperarSenhaViewModel> ();
		}

		private void ExecutarNavegarTelaCadastro ()
		{
			ShowViewModel<CadastroViewModel> ();
		}

		private async void ExecutarFazerLogin ()
		{
			try {
				// The finally block hides the progress indicator on every exit, including the
				// validation and cancellation returns.
				ProgressoVisivel = true;

				var erro = string.Empty;

				// Example: with both fields empty, the two messages are joined by a CR-LF line
				// break. With only the password empty, its message appears alone with no leading
				// break.
				if (string.IsNullOrEmpty (Usuario)) {
					erro = "- Informe seu e-mail";
				}

				if (string.IsNullOrEmpty (Senha)) {
					if (erro.Length > 0) {
						erro += "\r\n";
					}
					erro += "- Informe sua senha de acesso";
				}

				if (!string.IsNullOrEmpty (erro)) {
					ExibirPainelDispensavel (erro, "ok", "");
					return;
				}

				var appService = Mvx.Resolve<IAppService> ();
				var ouvinteServico = Mvx.Resolve<IOuvinteService> ();
				var analyticsService = Mvx.Resolve<IAnalyticsService> ();

				var resposta = await appService.FazerLoginAsync (Usuario, Senha, Sessao.Latitude, Sessao.Longitude, TaskToken);

				// After cancellation the reply is dropped without a panel and without any change
				// to Sessao.
				if (TaskToken.IsCancellationRequested) {
					return;
				}

				// A null reply only records an analytics event; no panel is shown, so the user
				// stays on the form.
				if (resposta == null) {

					analyticsService.SendEvent ("APP", "LOGIN", "EXECUTAR-FAZER-LOGIN-RESPOSTA-NULL");

				} else if (resposta.EhSucesso) {

					// Credentials are kept in Sessao because InitViewModel sends Sessao.Usuario
					// and Sessao.Senha when it opens a session.
					Sessao.Token = resposta.Detalhe;
					Sessao.EstaAutenticado = true;
					Sessao.Usuario = Usuario;
					Sessao.Senha = Senha;

					// Runs after Sessao is marked authenticated; if this call fails, Sessao stays
					// authenticated but the screen does not move on.
					var respostaOuvinte = await ouvinteServico.ObterAsync (true, TaskToken);

					if (respostaOuvinte == null) {

						analyticsService.SendEvent ("APP", "LOGIN", "EXECUTAR-FAZER-LOGIN-OUVINTE-NULL");

					} else if (respostaOuvinte.EhSucesso) {

						Sessao.Ouvinte = respostaOuvinte.Detalhe;
						ExecutarVoltar ();
						Continuar ();

					} else {

						ExibirPainelFixo (respostaOuvinte.Mensagem.Texto, "ok", "");
					}
				} else {

					ExibirPainelFixo (resposta.Mensagem.Texto, "ok", "");
				}

			} catch (System.Exception ex) {

				// Any exception, including one thrown by the services, is reported and replaced by
				// the generic friendly error message.
				Mvx.Resolve<IAnalyticsService> ().SendException ("LOGIN-VIEW-START", ex, true);

				ExibirMensagemAmigavelErroNoApp ();

			} finally {
				ProgressoVisivel = false;
			}
		}

		private void ExecutarFazerLoginFacebook ()
		{
			Mvx.Resolve<IFacebookService> ().IniciarAutenticacao ();
		}

		private void ExecutarFazerLoginFacebook (object uivc)
		{
			Mvx.Resolve<IFacebookService> ().IniciarAutenticacao (uivc);
		}

		public void Init (MenuItem menuItem)
		{
			Destino = menuItem;
		}

		public override void Start ()
		{
			Mvx.Resolve<IAnalyticsService> ().SendView ("APP/LOGIN");

			base.Start ();

			// A Facebook destination without a stored Facebook token starts authentication at once
			// and skips the authenticated check.
			if (Destino == MenuItem.Facebook && string.IsNullOrEmpty (Sessao.TokenFacebook)) {
				ExecutarFazerLoginFacebook ();
				return;
			}

			if (Sessao.EstaAutenticado) {
				// Off the calling thread and after 150 ms, leaves this screen and opens Destino,
				// just as a successful login would.
				Task.Run (async () => {
					await Task.Delay (150);
					ExecutarVoltar ();
					Continuar ();
				});
			}
		}

		/// <summary>
		/// Takes the outcome of Facebook authentication. Each step that may wait is followed by a
		/// cancellation check, which returns without any message.
		/// </summary>
		public async Task ContinuarValidacaoAsync (StatusAutenticacao status, Uri uriResposta)
		{
			try {
				ProgressoVisivel = true;

				var analyticsService = Mvx.Resolve<IAnalyticsService> ();
				var facebookService = Mvx.Resolve<IFacebookService> ();

				var accessToken = facebookService.ObterToken (status, uriResposta);

				if (TaskToken.IsCancellationRequested) {
					return;
				}

				if (string.IsNullOrEmpty (accessToken)) {
					ExibirPainelDispensavel ("Não foi possível concluir o login com o Facebook.", "ok", "");
					return;
				}

				var perfil = await facebookService.ObterPerfilAsync (accessToken);

				if (TaskToken.IsCancellationRequested) {
					return;
				}

				// A listener already in Sessao is reused and only gets FacebookId. Otherwise a new
				// one is filled from the Facebook profile, with promotional e-mails and the
				// newsletter opted in.
				var ouvinte = Sessao.Ouvinte;

				if (ouvinte == null) {
					ouvinte = new Ouvinte ();
					ouvinte.Nome = perfil.Nome;
					ouvinte.Email = perfil.Email;
					ouvinte.SexoMasculino = perfil.SexoMasculino;
					ouvinte.SexoFeminino = perfil.SexoFeminino;
					ouvinte.DataNascimento = perfil.DataNascimento;
					ouvinte.AceitaEmailsPromocionais = true;
					ouvinte.AceitaNewsletter = true;
				}

				ouvinte.FacebookId = perfil.Id;

				var ouvinteServico = Mvx.Resolve<IOuvinteService> ();
				var respostaInclusao = await ouvinteServico.IncluirFacebookAsync (ouvinte, TaskToken);

				if (TaskToken.IsCancellationRequested) {
					return;
				}

				if (respostaInclusao == null) {

					if (!TaskToken.IsCancellationRequested) {
						ExibirPainelFixo ("Estamos com problemas para processar seu login com o Facebook. Se o problema persistir, por favor, nos envie um e-mail pelo Fale Conosco.", "ok", "");
						analyticsService.SendEvent ("APP", "LOGIN", "CONTINUAR_VALIDACAO-RESPOSTA-INCLUIR-FACEBOOK-NULL");
					}
				} else if (respostaInclusao.EhSucesso) {

					await FazerLoginIntegradoAsync (perfil, ouvinteServico);

					// Stored once FazerLoginIntegradoAsync returns without throwing, whatever its
					// server replies were; Start checks this token to decide whether to
					// authenticate again.
					Sessao.TokenFacebook = accessToken;

				} else {

					ExibirPainelFixo (respostaInclusao.Mensagem.Texto, "ok", "");
				}

			} catch (System.Exception ex) {

				Mvx.Resolve<IAnalyticsService> ().SendException ("LOGIN-VIEW-CONTINUAR-VALIDACAO", ex, true);

				ExibirMensagemAmigavelErroNoApp ();

			} finally {
				ProgressoVisivel = false;
			}
		}

		private async Task FazerLoginIntegradoAsync (Perfil perfil, IOuvinteService ouvinteServico)
		{
			var appService = Mvx.Resolve<IAppService> ();
			var analyticsService = Mvx.Resolve<IAnalyticsService> ();

			var resposta = await appService.FazerLoginIntegradoAsync (perfil.Id, Sessao.Latitude, Sessao.Longitude, TaskToken);

			if (resposta == null) {

				analyticsService.SendEvent ("APP", "LOGIN", "FAZER-LOGIN-INTEGRACAO-RESPOSTA-NULL");

			} else if (resposta.EhSucesso) {

				Sessao.Token = resposta.Detalhe;
				Sessao.EstaAutenticado = true;
				Sessao.Usuario = perfil.Email;
				// Facebook sessions keep the e-mail and an empty password, with the Facebook id in
				// UsuarioFace, which InitViewModel passes to IniciarSessaoAsync.
				Sessao.Senha = string.Empty;
				Sessao.UsuarioFace = perfil.Id;

				var respostaOuvinte = await ouvinteServico.ObterAsync (true, TaskToken);

				if (respostaOuvinte == null) {

					analyticsService.SendEvent ("APP", "LOGIN", "FAZER-LOGIN-INTEGRACAO-OUVINTE-NULL");

				} else if (respostaOuvinte.EhSucesso) {

					Sessao.Ouvinte = respostaOuvinte.Detalhe;
					ExecutarVoltar ();
					Continuar ();

				} else {

					ExibirPainelFixo (respostaOuvinte.Mensagem.Texto, "ok", "");
					analyticsService.SendEvent ("APP", "LOGIN", "FAZER-LOGIN-INTEGRACAO-OUVINTE-NULL");
				}
			} else {
				ExibirPainelFixo (resposta.Mensagem.Texto, "ok", "");
				analyticsService.SendEvent ("APP", "LOGIN", "FAZER-LOGIN-INTEGRACAO-ERRO-SERVER");
			}
		}

		public void Continuar ()
		{
			try {

				// Destinations without a case here, MenuItem.Facebook among them, lead to no
				// further navigation after ExecutarVoltar.
				switch (Destino) {

				case MenuItem.Meu_Perfil:
					ShowViewModel<PerfilViewModel> ();
					break;

				case MenuItem.Musicas_Favortias:
					ShowViewModel<MusicasFavoritasViewModel> ();
					break;

				case MenuItem.Pedidos_Musica:
					ShowViewModel<PedidosMusicaViewModel> ();
					break;

				case MenuItem.Sobre:
					ShowViewModel<SobreViewModel> ();
					break;

				}
			} catch (System.Exception ex) {

				Mvx.Resolve<IAnalyticsService> ().SendException ("LOGIN-VIEW-CONTINUAR", ex, true);

				ExibirMensagemAmigavelErroNoApp ();
			}
		}
	}
}
