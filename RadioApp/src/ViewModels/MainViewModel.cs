using Acr.Settings;
using MvvmCross.Platform;
using Radio.App.Model;
using Radio.App.Plugins.Analytics;
using Radio.App.Plugins.Media;
using Radio.App.Plugins.Share;
using Radio.App.Services;
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Radio.App.Exception;

namespace Radio.App.ViewModels
{
	/// <summary>
	/// Classe:		MainViewModel <br />
	/// Objetivo:	Classe que representa a view model da View de inicio 
	/// </summary>
	[DataContract]
	public class MainViewModel : MenuViewModel
	{

		#region Fields
		private const string LAST_MUSIC_EVAL_REMINDER_KEY = "LAST-MUSIC-EVAL-REMINDER";
		private const string LAST_MUSIC_ASK_REMINDER_KEY = "LAST-MUSIC-ASK-REMINDER";
		private const string LAST_MUSIC_SHARE_REMINDER_KEY = "LAST-MUSIC-SHARE-REMINDER";
		/// <summary>
		/// numero maximo de dias desde que a opcao para pedir musica eh mostrada
		/// </summary>
		private const int MAX_DAYS_BEFORE_MUSIC_ASK_REMINDER = 5;
		/// <summary>
		/// numero maximo de dias desde que a opcao para avaliar musica eh mostrada
		/// </summary>
		private const int MAX_DAYS_BEFORE_MUSIC_EVAL_REMINDER = 7;
		/// <summary>
		/// numero maximo de dias desde que a opcao para compartilhar musica eh mostrada
		/// </summary>
		private const int MAX_DAYS_BEFORE_MUSIC_SHARE_REMINDER = 9;
		private const string TEXTO_COMPARTILHAR = "Que tal compartilhar com os amigos?";
		private const string TEXTO_AVALIAR = "Curtindo essa música? Clique no 'coração' e deixe sua avaliação.";
		private const string TEXTO_PEDIR_MUSICA = "Qual música gostaria de ouvir? Clique no menu ao lado do logo da rádio e peça sua música.";
		private IAoVivoService _aoVivoService;
		private IAnalyticsService _analytics;

		private MediaPlayerState _state;
		private bool _recuperandoConexao;
		private bool _acaoPararPlayerDisponivel;
		private bool _acaoIniciarPlayerDisponivel;
		private NoAr _noAr;
		private double _volume;
		private int _buffer;
		private bool _acaoComprarDisponivel;
		private bool _acaoCompartilharDisponivel;
		private bool _acaoVotarDisponivel;
		private int _votacaoNota;
		private bool _painelAvaliarMusicaVisivel;
		private bool _progressoAvaliarMusicaVisivel;
		private bool _progressoBufferVisivel;
		private Uri _streamingUri;

		#endregion Fields

		#region Constructors
		/// <summary>
		/// Construtor
		/// </summary>
		public MainViewModel()
		{
            // Starts stopped at full volume, so the first update of the available actions offers
            // only play.
            PlayerState = MediaPlayerState.Parado;
			Volume = 100;
		}
		#endregion Constructors

		#region Properties

        /// <summary>
		/// Atributo:	State <br />
		/// Objetivo:	Envia/retorna o estado do player
		/// </summary>
		[DataMember]
		public MediaPlayerState PlayerState
		{
			get { return _state; }
			set { SetProperty(ref _state, value); }
		}

		/// <summary>
		/// Atributo:	RecuperandoConexao <br />
		/// Objetivo:	Envia/retorna se o player esta recuperando a conexao
		/// </summary>
		[DataMember]
		public bool RecuperandoConexao
		{
			get { return _recuperandoConexao; }
			set { SetProperty(ref _recuperandoConexao, value); }
		}

		/// <summary>
		/// Atributo:	AcaoPlayerDisponivel <br />
		/// Objetivo:	Envia/retorna se a acao do player esta disponivel
		/// </summary>
		[DataMember]
		public bool AcaoPararPlayerDisponivel
		{
			get { return _acaoPararPlayerDisponivel; }
			set { SetProperty(ref _acaoPararPlayerDisponivel, value); }
		}

		/// <summary>
		/// Atributo:	AcaoPlayerDisponivel <br />
		/// Objetivo:	Envia/retorna se a acao do player esta disponivel
		/// </summary>
		[DataMember]
		public bool AcaoIniciarPlayerDisponivel
		{
			get { return _acaoIniciarPlayerDisponivel; }
			set { SetProperty(ref _acaoIniciarPlayerDisponivel, value); }
		}

		/// <summary>
		/// Atributo:	NoArData <br />
		/// Objetivo:	Envia/retorna os dados de no ar
		/// </summary>
		[DataMember]
		public NoAr NoAr
		{
			get { return _noAr; }
			set { SetProperty(ref _noAr, value); }
		}

		/// <summary>
		/// Atributo:	Volume <br />
		/// Objetivo:	Envia/retorna o volume
		/// </summary>
		[DataMember]
		public double Volume
		{
			get { return _volume; }
			set
			{
				SetProperty(ref _volume, value);
			}
		}

		/// <summary>
		/// Atributo:	Buffer <br />
		/// Objetivo:	Envia/retorna o buffer
		/// </summary>
		[DataMember]
		public int Buffer
		{
			get { return _buffer; }
			set { SetProperty(ref _buffer, value); }
		}

		/// <summary>
		/// Atributo:	AcaoComprarDisponivel <br />
		/// Objetivo:	Envia/retorna se a acao de comprar esta disponivel 
		/// </summary>
		[DataMember]
		public bool AcaoComprarDisponivel
		{
			get { return _acaoComprarDisponivel; }
			set { SetProperty(ref _acaoComprarDisponivel, value); }
		}

		/// <summary>
		/// Atributo:	AcaoCompartilharDisponivel <br />
		/// Objetivo:	Envia/retorna se a acao de compartilhar esta disponivel 
		/// </summary>
		[DataMember]
		public bool AcaoCompartilharDisponivel
		{
			get { return _acaoCompartilharDisponivel; }
			set { SetProperty(ref _acaoCompartilharDisponivel, value); }
		}

		/// <summary>
		/// Atributo:	AcaoVotarDisponivel <br />
		/// Objetivo:	Envia/retorna se a acao de votar esta disponivel 
		/// </summary>
		[DataMember]
		public bool AcaoVotarDisponivel
		{
			get { return _acaoVotarDisponivel; }
			set { SetProperty(ref _acaoVotarDisponivel, value); }
		}

		/// <summary>
		/// Atributo:	VotacaoNota <br />
		/// Objetivo:	Envia/retorna a nota da votacao
		/// </summary>
		[DataMember]
		public int VotacaoNota
		{
			get { return _votacaoNota; }
			set { SetProperty(ref _votacaoNota, value); }
		}

		/// <summary>
		/// Atributo:	PainelAvaliarMusicaVisivel <br />
		/// Objetivo:	Envia/retorna se o painel de avaliar musica esta visivel
		/// </summary>
		[DataMember]
		public bool PainelAvaliarMusicaVisivel
		{
			get { return _painelAvaliarMusicaVisivel; }
			set { SetProperty(ref _painelAvaliarMusicaVisivel, value); }
		}

		/// <summary>
		/// Atributo:	ProgressoAvaliarMusicaVisivel <br />
		/// Objetivo:	Envia/retorna se o progresso de avaliar musica esta visivel
		/// </summary>
		[DataMember]
		public bool ProgressoAvaliarMusicaVisivel
		{
			get { return _progressoAvaliarMusicaVisivel; }
			set { SetProperty(ref _progressoAvaliarMusicaVisivel, value); }
		}

		/// <summary>
		/// Atributo:	ProgressoBufferVisivel <br />
		/// Objetivo:	Envia/retorna se o progresso de buffer esta visivel
		/// </summary>
		[DataMember]
		public bool ProgressoBufferVisivel
		{
			get { return _progressoBufferVisivel; }
			set { SetProperty(ref _progressoBufferVisivel, value); }
		}

		/// <summary>
		/// Atributo:	StreamingUri <br />
		/// Objetivo:	Envia/retorna a url do streaming da radio
		/// </summary>
		[DataMember]
		public Uri StreamingUri
		{
			get { return _streamingUri; }
			set { SetProperty(ref _streamingUri, value); }
		}

		/// <summary>
		/// Atributo:	AvaliarMusica <br />
		/// Objetivo:	Envia/retorna o comando de avaliar musica
		/// </summary>
		public MvvmCross.Core.ViewModels.MvxCommand AvaliarMusica
		{
			get
			{
				_avaliarMusicaCommand = _avaliarMusicaCommand ?? new MvvmCross.Core.ViewModels.MvxCommand(ExecutarAvaliarMusica);
				return _avaliarMusicaCommand;
			}
		}

		/// <summary>
		/// Atributo:	EnviarAvaliacaoMusica <br />
		/// Objetivo:	Envia/retorna o comando de enviar avaliacao de musica
		/// </summary>
		public MvvmCross.Core.ViewModels.MvxCommand EnviarAvaliacaoMusica
		{
			get
			{
				_enviarAvaliacaoMusicaCommand = _enviarAvaliacaoMusicaCommand ?? new MvvmCross.Core.ViewModels.MvxCommand(ExecutarEnviarAvaliacaoMusica);
				return _enviarAvaliacaoMusicaCommand;
			}
		}

		/// <summary>
		/// Atributo:	CancelarAvaliacaoMusica <br />
		/// Objetivo:	Envia/retorna o comando de cancelar avaliacao de musica
		/// </summary>
		public MvvmCross.Core.ViewModels.MvxCommand CancelarAvaliacaoMusica
		{
			get
			{
				_cancelarAvaliacaoMusicaCommand = _cancelarAvaliacaoMusicaCommand ?? new MvvmCross.Core.ViewModels.MvxCommand(ExecutarCancelarAvaliacaoMusica);
				return _cancelarAvaliacaoMusicaCommand;
			}
		}

		/// <summary>
		/// Atributo:	CompartilharMusica <br />
		/// Objetivo:	Envia/retorna o comando de compartilhar musica
		/// </summary>
		public MvvmCross.Core.ViewModels.MvxCommand CompartilharMusica
		{
			get
			{
				_compartilharMusicaCommand = _compartilharMusicaCommand ?? new MvvmCross.Core.ViewModels.MvxCommand(ExecutarCompartilharMusica);
				return _compartilharMusicaCommand;
			}
			set { _compartilharMusicaCommand = value; }
		}

		/// <summary>
		/// Atributo:	ComprarMusica <br />
		/// Objetivo:	Envia/retorna o comando de comprar musica
		/// </summary>
		public MvvmCross.Core.ViewModels.MvxCommand ComprarMusica
		{
			get
			{
				_comprarMusicaCommand = _comprarMusicaCommand ?? new MvvmCross.Core.ViewModels.MvxCommand(ExecutarComprarMusica);
				return _comprarMusicaCommand;
			}
		}

		/// <summary>
		/// Atributo:	PararStreaming <br />
		/// Objetivo:	Envia/retorna o comando para parar o streaming da radio
		/// </summary>
		public MvvmCross.Core.ViewModels.MvxCommand PararStreaming
		{
			get
			{
				_pararAudioCommand = _pararAudioCommand ?? new MvvmCross.Core.ViewModels.MvxCommand(ExecutarPararStreaming);
				return _pararAudioCommand;
			}
		}

		/// <summary>
		/// Atributo:	IniciarStreaming <br />
		/// Objetivo:	Envia/retorna o comando para iniciar o streaming da radio
		/// </summary>
		public MvvmCross.Core.ViewModels.MvxCommand IniciarStreaming
		{
			get
			{
				_iniciarAudioCommand = _iniciarAudioCommand ?? new MvvmCross.Core.ViewModels.MvxCommand(ExecutarIniciarStreaming);
				return _iniciarAudioCommand;
			}
		}

		#endregion Properties

		#region Commands 

		private MvvmCross.Core.ViewModels.MvxCommand _avaliarMusicaCommand;
		private MvvmCross.Core.ViewModels.MvxCommand _enviarAvaliacaoMusicaCommand;
		private MvvmCross.Core.ViewModels.MvxCommand _cancelarAvaliacaoMusicaCommand;
		private MvvmCross.Core.ViewModels.MvxCommand _compartilharMusicaCommand;
		private MvvmCross.Core.ViewModels.MvxCommand _comprarMusicaCommand;
		private MvvmCross.Core.ViewModels.MvxCommand _pararAudioCommand;
		private MvvmCross.Core.ViewModels.MvxCommand _iniciarAudioCommand;

		#endregion Commands

		#region Methods

		/// <summary>
		/// Metodo:		Start <br />
		/// Objetivo:	Inicializa a view model
		/// </summary>
		public override void Start()
		{			
			_aoVivoService = Mvx.Resolve<IAoVivoService>();
			_analytics = Mvx.Resolve<IAnalyticsService>();
			_analytics.SendView("APP/PLAYER");
			var locationService = Mvx.Resolve<MvvmCross.Plugins.Location.IMvxLocationWatcher>();
			// The location watcher is stopped when this screen starts, so it does not keep running
			// here; ObterLocalizacaoAsync uses the coordinates already held in Sessao.
			if (locationService.Started)
				locationService.Stop();

			// The now-playing data is loaded before the available actions are computed, because
			// voting depends on NoAr.
			NoAr = _aoVivoService.ObterTocandoAgora();
						
			AtualizarAcoesDisponiveis();
            // Only the music request invite is tried at start; the rating and share invites are
            // public and triggered elsewhere.
            ExibirConviteParaPedirMusica();			
		}

		protected override void ReleaseHandlers()
		{
		}

        /// <summary>
		/// Metodo:		InformarFalhaPlayer <br />
		/// Objetivo:	Informa a falha de comunicacao proveniente do player
		/// </summary>
		public void InformarFalhaPlayer()
		{
			ExibirPainelDispensavel(
				"Perdemos a comunicação com o nosso streaming. Verifique sua conexão e tente novamente e, se o problema persistir, nos envie um email no Fale Conosco.",
				"ok");
		}


		/// <summary>
		/// Metodo:		playerService_VolumeChanged <br />
		/// Objetivo:	Manipula o evento de alteracao do volume da radio
		/// </summary>
		private void playerService_VolumeChanged(object sender, PlayerEventArgs e)
		{
			Volume = e.Volume;
		}

		/// <summary>
		/// Metodo:		playerService_CurrentStateChanged <br />
		/// Objetivo:	Manipula o evento de alteracao do status do player
		/// </summary>
		private void playerService_CurrentStateChanged(object sender, PlayerEventArgs e)
		{
		}

		/// <summary>
		/// Metodo:		ExecutarAvaliarMusica <br />
		/// Objetivo:	Executa a acao de avaliar musica
		/// </summary>
		private void ExecutarAvaliarMusica()
		{
			// Rating requires a session; anonymous users are sent to login, marked as coming from
			// the initial menu item, and the rating panel stays closed.
			if (!Sessao.EstaAutenticado)
			{
				ShowViewModel<LoginViewModel>(new { menuItem = MenuItem.Inicial });
				return;
			}			
			PainelAvaliarMusicaVisivel = true;
		}

		/// <summary>
		/// Metodo:		ExecutarEnviarAvaliacaoMusica <br />
		/// Objetivo:	Executa a acao de enviar avaliacao da musica
		/// </summary>
		private async void ExecutarEnviarAvaliacaoMusica()
		{
			// The panel closes before the zero check, so confirming with no rating just dismisses
			// it without sending anything.
			PainelAvaliarMusicaVisivel = false;			
			if (VotacaoNota == 0)
				return;

			ProgressoAvaliarMusicaVisivel = true;
			try
			{
				// Voting stays disabled while the request is in flight so a second tap cannot send
				// a duplicate rating. It is recomputed after the finally block whether the send
				// succeeded, failed or threw.
				AcaoVotarDisponivel = false;
				var service = Mvx.Resolve<IMusicaService>();
				
				var retorno = await service.AvaliarAsync(NoAr.Musica, VotacaoNota, TaskToken);
				if (retorno.EhSucesso)
				{
					ExibirPainelTemporario("Obrigado pela sua avaliação", "fechar", "", 3);					
					// Lets the live service record the rating, which is expected to set
					// AvaliacaoRealizada so that VotacaoEstaDisponivel turns voting off for this
					// song.
					_aoVivoService.MusicaAvaliada(NoAr);
				}
				else
				{
					ExibirPainelDispensavel(retorno.Mensagem.Texto, "ok");					
				}
				// The rating is cleared only after a response arrives. If the call throws, the
				// chosen rating stays set.
				VotacaoNota = 0;
			}
			catch (System.Exception e)
			{
				Mvx.Resolve<IAnalyticsService>().SendException("MAIN-VIEW-EXECUTAR-ENVIAR-AVALIACAO-MUSICA", e, true);
				ExibirMensagemAmigavelErroNoApp();
			}
			finally
			{
				ProgressoAvaliarMusicaVisivel = false;
			}
            AcaoVotarDisponivel = VotacaoEstaDisponivel();
		}

		/// <summary>
		/// Metodo:		ExecutarCancelarAvaliacaoMusica <br />
		/// Objetivo:	Executa a acao de cancelar avaliacao da musica
		/// </summary>
		private void ExecutarCancelarAvaliacaoMusica()
		{
			VotacaoNota = 0;
			PainelAvaliarMusicaVisivel = false;
        }

		/// <summary>
		/// Metodo:		ExecutarCompartilharMusica <br />
		/// Objetivo:	Executa a acao de compartilhar a musica
		/// </summary>
		private async void ExecutarCompartilharMusica()
		{			
			// Sharing only happens on iOS; on other platforms this command does nothing.
			if (Sessao.DeviceInfo.OSPlatform == "iOS")
			{
				// Argument 0 is the radio name in upper case without spaces, used as a hashtag; 1
				// and 2 are the title and artist; 3 is the platform hashtag. A radio named "Radio
				// X" with the song "Song" by "Band" gives "CURTINDO Song - Band #RADIOX
				// #IOSRADIOX".
				await Mvx.Resolve<IShareService>().MakeShareAsync(
				string.Format("CURTINDO {1} - {2} #{0} #{3}{0}", Sessao.Radio.Nome.ToUpperInvariant().Replace(" ", ""), NoAr.Musica.Titulo, NoAr.Musica.Artista, Sessao.DeviceInfo.OSPlatform.ToUpperInvariant().Replace(" ", "")),
				string.Format("{0} #{1}",NoAr.Musica.Titulo, Sessao.Radio.Nome.ToUpperInvariant().Replace(" ", "")));
			}
		}

		/// <summary>
		/// Metodo:		ExecutarComprarMusica <br />
		/// Objetivo:	Executa a acao de comprar a musica
		/// </summary>
		private void ExecutarComprarMusica()
		{
		}

		/// <summary>
		/// Metodo:		ExecutarIniciarStreaming <br />
		/// Objetivo:	Executa a acao de iniciar o play do streaming da radio
		/// </summary>
		private void ExecutarIniciarStreaming()
		{
		}

		/// <summary>
		/// Metodo:		ObterLocalizacaoAsync <br />
		/// Objetivo:	Obtem a localizacao
		/// </summary>
		public async Task<Localizacao> ObterLocalizacaoAsync()
		{
			// Exactly 0,0 is taken to mean no position is known yet, and the lookup is skipped.
			if(Sessao.Latitude == 0 && Sessao.Longitude == 0)
				return null;

            try
			{
				var service = Mvx.Resolve<IAppService>();
				var retorno = await service.ObterLocalizacaoAsync(Sessao.Latitude, Sessao.Longitude, this.TaskToken);
				
				if (retorno == null)
					return null;

				if(!retorno.EhSucesso)
				{
					// A failed result is reported with its error when there is one, otherwise with
					// the internal message text; the caller always gets null for any failure.
					if (retorno.Error != null)
						_analytics.SendException("MAIN-VIEW-EXECUTAR-OBTERLOCALIZACAO", retorno.Error);
					else if (retorno.Mensagem != null)
						_analytics.SendException("MAIN-VIEW-EXECUTAR-OBTERLOCALIZACAO", new AppException(retorno.Mensagem.Interno));
					return null;
				}
				return retorno.Detalhe;
			}
			catch(System.Exception e)
			{
				_analytics.SendException("MAIN-VIEW-EXECUTAR-OBTERLOCALIZACAO", e);
				return null;
			}
		}

		/// <summary>
		/// Metodo:		ObterUrlStreamAsync <br />
		/// Objetivo:	Obtem a url do streaming da radio
		/// </summary>
		public async Task<string> ObterUrlStreamAsync()
		{
			try
			{
				ProgressoBufferVisivel = true;
				// The cancellation token is checked before and after the request so that a
				// cancelled screen shows no error panel. Every failure path returns an empty
				// string rather than null.
				if (this.TaskToken.IsCancellationRequested)
					return string.Empty;

				
				var retorno = await _aoVivoService.ObterUrlStreamAsync(this.TaskToken);
				
				if (retorno == null)
					return string.Empty;
				if (this.TaskToken.IsCancellationRequested)
					return string.Empty;

				// Relative strings pass too, so callers cannot assume an absolute address.
				if (Uri.IsWellFormedUriString(retorno.Detalhe, UriKind.RelativeOrAbsolute))
					return retorno.Detalhe;
				
				if(retorno.Error != null)
					_analytics.SendException("MAIN-VIEW-EXECUTAR-STREAMING-URL-INVALID", retorno.Error);
				else
					_analytics.SendException("MAIN-VIEW-EXECUTAR-STREAMING-URL-INVALID", new AppException("[STREAMING INVALIDO '" + retorno.Detalhe + "'] : " + (retorno.Mensagem?.Interno ?? string.Empty)));
				ExibirPainelDispensavel("Não foi possível se conectar ao nosso streaming. Verifique sua conexão e tente novamente e, se o problema persistir, nos envie um email no Fale Conosco.", "ok");
				return string.Empty;
			}
			finally
			{
				// The buffer spinner is hidden on every exit path, including the early returns and
				// exceptions, which propagate to the caller.
				ProgressoBufferVisivel = false;
			}
		}

		/// <summary>
		/// Metodo:		IniciarPlayerStreaming <br />
		/// Objetivo:	Inicia o player para o streaming da radio
		/// </summary>
		private void ExecutarIniciarPlayerStreaming()
		{
		}

		/// <summary>
		/// Metodo:		PararStreaming <br />
		/// Objetivo:	Para o play do streaming da radio
		/// </summary>
		private async void ExecutarPararStreaming()
		{
		}

		/// <summary>
		/// Metodo:		AtualizarAcoesDisponiveis <br />
		/// Objetivo:	Atualiza as acoes disponiveis
		/// </summary>
		public void AtualizarAcoesDisponiveis()
		{
			switch(PlayerState)
			{
				// While buffering only stop is offered. Share, buy and vote stay hidden until
				// playback state says audio is playing.
				case MediaPlayerState.Buffering:
					ProgressoBufferVisivel = true;
					AcaoCompartilharDisponivel = false;
					AcaoComprarDisponivel = false;
					AcaoVotarDisponivel = false;
					AcaoPararPlayerDisponivel = true;
					if (AcaoIniciarPlayerDisponivel)
						AcaoIniciarPlayerDisponivel = false;
					break;
				case MediaPlayerState.Parado:
					ProgressoBufferVisivel = false;
					AcaoCompartilharDisponivel = false;
					AcaoComprarDisponivel = false;
					AcaoVotarDisponivel = false;
					AcaoIniciarPlayerDisponivel = true;
					AcaoPararPlayerDisponivel = false;
					break;
				// Every state other than Buffering and Parado counts as playing. Buy availability
				// is left unchanged here, and voting also depends on the current song.
				default:
					ProgressoBufferVisivel = false;
					AcaoIniciarPlayerDisponivel = false;
					AcaoPararPlayerDisponivel = true;
					AcaoCompartilharDisponivel = true;
                    AcaoVotarDisponivel = VotacaoEstaDisponivel();                    
					break;
			}
		}

		/// <summary>
		/// Metodo:		AoVivoService_MusicaAtualizada <br />
		/// Objetivo:	Manipula o evento de atualizacao de musica
		/// </summary>
		public void AoVivoService_MusicaAtualizada(object sender, AoVivoEventArgs e)
		{	
		}

		public void ExibirConviteParaCompartilharMusica()
		{
			// Runs only while no panel text is set, so an invite never replaces a message already
			// on screen. The three invites therefore compete and at most one shows at a time.
			if (string.IsNullOrEmpty(TextoMensagem))
			{
				DateTime data = DateTime.Now.Date;
				var settings = Mvx.Resolve<ISettings>();
				try
				{
					if (settings.Contains(MainViewModel.LAST_MUSIC_SHARE_REMINDER_KEY))
					{
						// If the stored text does not parse, nothing is shown and nothing is
						// rewritten, so an unparseable value blocks this invite until the key is
						// replaced elsewhere.
						if (settings.Get<string>(MainViewModel.LAST_MUSIC_SHARE_REMINDER_KEY).TryParseToDate(out data))
						{
							// Counts whole calendar days since the last reminder and needs
							// strictly more than the limit. With a limit of 9, a reminder stored
							// on day 0 shows again on day 10, not on day 9.
							if ((DateTime.Now.Date - data).Days > MAX_DAYS_BEFORE_MUSIC_SHARE_REMINDER)
							{
								this.ExibirPainelDispensavel(MainViewModel.TEXTO_COMPARTILHAR, "mais tarde", "compartilhar");
								settings.Remove(MainViewModel.LAST_MUSIC_SHARE_REMINDER_KEY);
								settings.Set(MainViewModel.LAST_MUSIC_SHARE_REMINDER_KEY, DateTime.Now.Date.ParseToString());
							}
						}
					}
					else
						settings.Set(MainViewModel.LAST_MUSIC_SHARE_REMINDER_KEY, DateTime.Now.Date.ParseToString());
				}
				catch (System.Exception)
				{
					// Any failure while reading or parsing the stored date resets it to today. A
					// corrupt value therefore delays the invite by a full period instead of
					// failing every time; only a failure of this reset goes to analytics.
					try
					{
						settings.Set(MainViewModel.LAST_MUSIC_SHARE_REMINDER_KEY, DateTime.Now.Date.ParseToString());
					}
					catch (System.Exception error)
					{
						MvvmCross.Platform.Mvx.Resolve<IAnalyticsService>().SendException("MAIN-VIEW-ENVIAR-CONVITE-PARA-COMPARTILHAR-MUSICA", error);
					}
				}
			}
		}

		public void ExibirConviteParaAvaliarMusica()
		{
			if (string.IsNullOrEmpty(TextoMensagem))
			{
				DateTime data = DateTime.Now.Date;
				var settings = Mvx.Resolve<ISettings>();
				try
				{
					if (settings.Contains(MainViewModel.LAST_MUSIC_EVAL_REMINDER_KEY))
					{
						if (settings.Get<string>(MainViewModel.LAST_MUSIC_EVAL_REMINDER_KEY).TryParseToDate(out data))
						{
							if ((DateTime.Now.Date - data).Days > MAX_DAYS_BEFORE_MUSIC_EVAL_REMINDER)
							{
								this.ExibirPainelDispensavel(MainViewModel.TEXTO_AVALIAR, "mais tarde", "avaliar");
								settings.Remove(MainViewModel.LAST_MUSIC_EVAL_REMINDER_KEY);
								settings.Set(MainViewModel.LAST_MUSIC_EVAL_REMINDER_KEY, DateTime.Now.Date.ParseToString());
							}
						}
					}
					else
						settings.Set(MainViewModel.LAST_MUSIC_EVAL_REMINDER_KEY, DateTime.Now.Date.ParseToString());
				}
				catch (System.Exception)
				{
					try
					{
						settings.Set(MainViewModel.LAST_MUSIC_EVAL_REMINDER_KEY, DateTime.Now.Date.ParseToString());
					}
					catch (System.Exception error)
					{
						MvvmCross.Platform.Mvx.Resolve<IAnalyticsService>().SendException("MAIN-VIEW-ENVIAR-CONVITE-PARA-AVALIAR-MUSICA", error);
					}
				}
			}
		}

		public void ExibirConviteParaPedirMusica()
		{
			if (string.IsNullOrEmpty(TextoMensagem))
			{
				DateTime data = DateTime.Now.Date;
				var settings = Mvx.Resolve<ISettings>();
				try
				{
					if (settings.Contains(MainViewModel.LAST_MUSIC_ASK_REMINDER_KEY))
					{
                        if (settings.Get<string>(MainViewModel.LAST_MUSIC_ASK_REMINDER_KEY).TryParseToDate(out data))
						{
							if ((DateTime.Now.Date - data).Days > MAX_DAYS_BEFORE_MUSIC_ASK_REMINDER)
							{
								this.ExibirPainelDispensavel(MainViewModel.TEXTO_PEDIR_MUSICA, "mais tarde", "pedir música");
								settings.Remove(MainViewModel.LAST_MUSIC_ASK_REMINDER_KEY);								
								// This branch stores DateTime.Now with its time of day, unlike the
								// other invites and the catch below, which store only the date.
								// The next check still subtracts it from today's date and counts
								// whole days.
								settings.Set(MainViewModel.LAST_MUSIC_ASK_REMINDER_KEY, DateTime.Now.ParseToString());
							}
						}
					}
					else
						settings.Set(MainViewModel.LAST_MUSIC_ASK_REMINDER_KEY, DateTime.Now.ParseToString());
				}
				catch (System.Exception)
				{
					try
					{
						settings.Set(MainViewModel.LAST_MUSIC_ASK_REMINDER_KEY, DateTime.Now.Date.ParseToString());
					}
					catch (System.Exception error)
					{
						MvvmCross.Platform.Mvx.Resolve<IAnalyticsService>().SendException("MAIN-VIEW-ENVIAR-CONVITE-PARA-PEDIR-MUSICA", error);
					}
				}
			}
		}

        /// <summary>
        /// The panel's "continue" button is routed by comparing the current panel text with the
        /// invite constants, so editing any of the three invite texts also changes which action
        /// runs; text that matches none falls through to the base handler.
        /// </summary>
        protected override void ExecutarPainelBotaoContinuar()
        {
            var analytics = Mvx.Resolve<IAnalyticsService>();
			if(TextoMensagem.Equals(MainViewModel.TEXTO_AVALIAR))
            {
				analytics.SendEvent("CONVITE", "AVALIAR MÚSICA", "SUCESSO");
				this.AvaliarMusica.Execute();
            }			
			else if(TextoMensagem.Equals(MainViewModel.TEXTO_COMPARTILHAR))
			{
				analytics.SendEvent("CONVITE", "COMPARTILHAR", "SUCESSO");
				this.CompartilharMusica.Execute();
			}
			else if (TextoMensagem.Equals(MainViewModel.TEXTO_PEDIR_MUSICA))
			{
				analytics.SendEvent("CONVITE", "PEDIR MÚSICA", "SUCESSO");
                this.VerPaginaPedidosMusicas.Execute();
			}
            else
                base.ExecutarPainelBotaoContinuar();
        }

        protected bool VotacaoEstaDisponivel()
        {
            // Voting needs a known radio and song that has not been rated yet. The song must also
            // have a title that differs from the radio name, since a title equal to the radio name
            // presumably marks station content instead of a real track.
            return Sessao.Radio != null &&
            NoAr != null &&
            NoAr.Musica != null &&
            !NoAr.Musica.AvaliacaoRealizada &&
            !string.IsNullOrEmpty(this.NoAr.Musica.Titulo) &&
            !this.NoAr.Musica.Titulo.Equals(Sessao.Radio.Nome);
        }
		#endregion Methods
	}
}
