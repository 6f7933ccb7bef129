/*
 * Base for the app's screens. It owns one cancellation source, whose token derived classes pass to
 * their service calls, and the state of a single message panel bound by the views. Panels come in
 * three kinds that differ only in PainelMensagemEhFixo and an optional timed hide, and the panel's
 * two buttons run overridable actions. Leaving a screen cancels its pending work, and logout
 * clears stored data and the shared Sessao before opening the login screen.
 */
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Radio.App.Model;
using Radio.App.Plugins.Analytics;
using Radio.App.Services;

namespace Radio.App.ViewModels
{
	[DataContract]
	public abstract class SimpleViewModel : MvxViewModel
	{
		private CancellationTokenSource _cancellationToken;

		private bool _progressoVisivel;
		private bool _painelMensagemVisivel;
		private bool _painelMensagemEhFixo;
		private string _textoMensagem;
		private string _textoBotaoContinuarPainel;
		private string _textoBotaoCancelarPainel;
		private bool _botaoCancelarPainelVisivel;
		private bool _botaoContinuarPainelVisivel;

		private MvxCommand _painelAcaoBotaoContinuarCommand;
		private MvxCommand _painelAcaoBotaoCancelarCommand;
		private MvxCommand _voltarCommand;

		public SimpleViewModel()
		{
			// Created once per view model and never replaced, so after CancelarTarefaEmExecucao
			// every later read of TaskToken gives an already-cancelled token.
			_cancellationToken = new CancellationTokenSource();
		}

		protected CancellationToken TaskToken
		{
			get { return _cancellationToken.Token; }
		}

		public bool LogadoFacebook
		{
            // True only while authenticated with a non-empty Facebook token.
            get { return Sessao.EstaAutenticado && !string.IsNullOrEmpty(Sessao.TokenFacebook); }
		}

		[DataMember]
		public bool ProgressoVisivel
		{
			get { return _progressoVisivel; }
			set { SetProperty(ref _progressoVisivel, value); }
		}

		[DataMember]
		public bool PainelMensagemVisivel
		{
			get { return _painelMensagemVisivel; }
			set { SetProperty(ref _painelMensagemVisivel, value); }
		}

		[DataMember]
		public bool PainelMensagemEhFixo
		{
			get { return _painelMensagemEhFixo; }
			set { SetProperty(ref _painelMensagemEhFixo, value); }
		}

		[DataMember]
		public string TextoMensagem
		{
			get { return _textoMensagem; }
			set { SetProperty(ref _textoMensagem, value); }
		}

		[DataMember]
		public string TextoBotaoContinuarPainel
		{
			get { return _textoBotaoContinuarPainel; }
			set { SetProperty(ref _textoBotaoContinuarPainel, value); }
		}

		[DataMember]
		public string TextoBotaoCancelarPainel
		{
			get { return _textoBotaoCancelarPainel; }
			set { SetProperty(ref _textoBotaoCancelarPainel, value); }
		}

		[DataMember]
		public bool BotaoCancelarPainelVisivel
		{
			get { return _botaoCancelarPainelVisivel; }
			set { SetProperty(ref _botaoCancelarPainelVisivel, value); }
		}

		[DataMember]
		public bool BotaoContinuarPainelVisivel
		{
			get { return _botaoContinuarPainelVisivel; }
			set { SetProperty(ref _botaoContinuarPainelVisivel, value); }
		}

		public MvxCommand PainelAcaoBotaoContinuar
		{
			get
			{
				// Commands are created on first read and cached, so bindings always receive the
				// same instance.
				_painelAcaoBotaoContinuarCommand = _painelAcaoBotaoContinuarCommand ??
				                                   new MvxCommand(ExecutarPainelBotaoContinuar);
				return _painelAcaoBotaoContinuarCommand;
			}
		}

		public MvxCommand PainelAcaoBotaoCancelar
		{
			get
			{
				_painelAcaoBotaoCancelarCommand = _painelAcaoBotaoCancelarCommand ??
				                                  new MvxCommand(ExecutarPainelBotaoCancelar);
				return _painelAcaoBotaoCancelarCommand;
			}
		}

		public MvxCommand Voltar
		{
			get
			{
				_voltarCommand = _voltarCommand ?? new MvxCommand(ExecutarVoltar);
				return _voltarCommand;
			}
		}

		protected void ExecutarVoltar()
		{
			// Pending requests are cancelled before the screen closes, so awaiting methods can see
			// IsCancellationRequested and stop.
			CancelarTarefaEmExecucao();
			ReleaseHandlers();
			
			Close(this);
		}

		protected virtual void ExecutarPainelBotaoContinuar()
		{
			PainelMensagemVisivel = false;
			TextoMensagem = string.Empty;
		}

		/// <summary>
		/// Both panel actions only hide and clear the panel; derived screens override them to add
		/// behaviour, as the sign-up screen does to close itself.
		/// </summary>
		protected virtual void ExecutarPainelBotaoCancelar()
		{
			PainelMensagemVisivel = false;
			TextoMensagem = string.Empty;
		}

		public void CancelarTarefaEmExecucao()
		{
            _cancellationToken.Cancel();
        }

        public bool VerNotificacao(string parametro)
        {
            // Handlers are released before navigating to the landing screen with the given
            // parameter; the result of ShowViewModel is returned.
            ReleaseHandlers();
            return ShowViewModel<LandingViewModel>(new { parametro = parametro });
        }

        /// <summary>
        /// Empty here; overrides run before ExecutarVoltar closes the screen and before
        /// VerNotificacao navigates.
        /// </summary>
        protected virtual void ReleaseHandlers()
        {
            
        }

        public void ExecutarLogout(bool fecharViewAtual)
        {
            // The stored listener, requested songs and rated songs are wiped; Sessao.Token is not
            // cleared here.
            var localStorage = new LocalStorageService();
            localStorage.Clear<Ouvinte>();
            localStorage.ClearList<MusicaPedida>();
            localStorage.ClearList<MusicaAvaliada>();

            Sessao.EstaAutenticado = false;
            Sessao.Ouvinte = null;
            Sessao.Senha = null;
            Sessao.Usuario = null;
            Sessao.UsuarioFace = null;
            Sessao.TokenFacebook = null;

            // With fecharViewAtual the current screen is closed first, cancelling its pending
            // work, and then login opens with the profile menu item.
            if (fecharViewAtual)
                ExecutarVoltar();

            ShowViewModel<LoginViewModel>(new { menuItem = MenuItem.Meu_Perfil });
        }

        public void LoginFacebook()
        {
            ShowViewModel<LoginViewModel>(new { menuItem = MenuItem.Facebook });
        }

        public void ExibirMensagemAmigavelErroNoApp()
		{
			// Fixed panel with only an "ok" cancel button, since the empty continue text hides the
			// other button.
			ExibirPainelFixo("Ocorreu um erro interno e coletamos informações para analisar o erro e trabalhar na correção.", "ok", string.Empty);
		}

		public void ExibirPainelDispensavel(string mensagem, string textoCancelar = "Cancelar", string textoContinuar = "")
		{
            // Hiding first makes the later true assignment a real change, so the view is notified
            // again even if a panel was already showing. Each button is visible only when its text
            // is non-empty; for example (msg, "ok") shows just an "ok" cancel button.
            PainelMensagemVisivel = false;

            BotaoContinuarPainelVisivel = !string.IsNullOrEmpty(textoContinuar);
			BotaoCancelarPainelVisivel = !string.IsNullOrEmpty(textoCancelar);
			TextoBotaoCancelarPainel = textoCancelar;
			TextoBotaoContinuarPainel = textoContinuar;
			TextoMensagem = mensagem;
			PainelMensagemEhFixo = false;
			PainelMensagemVisivel = true;
		}

		public void ExibirPainelFixo(string mensagem, string textoCancelar = "Cancelar", string textoContinuar = "")
		{
            PainelMensagemVisivel = false;

            BotaoContinuarPainelVisivel = !string.IsNullOrEmpty(textoContinuar);
			BotaoCancelarPainelVisivel = !string.IsNullOrEmpty(textoCancelar);
			TextoBotaoCancelarPainel = textoCancelar;
			TextoBotaoContinuarPainel = textoContinuar;
			TextoMensagem = mensagem;
			// Same as the dismissible panel but marked fixed, which also stops any pending timed
			// hide from closing it.
			PainelMensagemEhFixo = true;
			PainelMensagemVisivel = true;

		}

		public void ExibirPainelTemporario(string mensagem, string textoCancelar = "Cancelar", string textoContinuar = "",
			int totalSegundos = 3)
		{
            PainelMensagemVisivel = false;

            BotaoContinuarPainelVisivel = !string.IsNullOrEmpty(textoContinuar);
			BotaoCancelarPainelVisivel = !string.IsNullOrEmpty(textoCancelar);
			TextoBotaoCancelarPainel = textoCancelar;
			TextoBotaoContinuarPainel = textoContinuar;
			TextoMensagem = mensagem;
			PainelMensagemEhFixo = false;
			PainelMensagemVisivel = true;

			// The timer keeps running even if another panel is shown in the meantime, but hides
			// the panel only while it is not fixed and still shows this text, so a newer fixed
			// panel, or one with another text, stays; 3 seconds by default.
			Task.Run(async () =>
			{
				await Task.Delay(totalSegundos * 1000);
				if (!PainelMensagemEhFixo && TextoMensagem == mensagem)
					PainelMensagemVisivel = false;
			});
		}

        /// <summary>
        /// Opens the landing screen with the given parameter, like VerNotificacao but without
        /// releasing handlers.
        /// </summary>
        public void ExecutarVerCampanha(string parametro)
        {
            ShowViewModel<LandingViewModel>(new { parametro = parametro});
        }
	}
}
