// Made by Debian's aapt (its R.java) from Resources/ and Properties/AndroidManifest.xml: the ids of
// the app's resources, with layout and drawable names in the case of their files.
namespace Radio.App.Droid
{
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int ic_action_play = 0x7f020000;
			public const int ic_action_stop = 0x7f020001;
			public const int Icon = 0x7f020002;
		}

		public partial class Id
		{
			public const int RadioUnderlineView = 0x7f050046;
			public const int SiteTextView = 0x7f05005b;
			public const int artistaEditText = 0x7f050048;
			public const int artistaImageView = 0x7f050027;
			public const int artistaTextView = 0x7f05001c;
			public const int avaliacaoProgressBar = 0x7f050035;
			public const int avaliarButton = 0x7f050039;
			public const int avaliarButtonAction = 0x7f05002b;
			public const int bairroEditText = 0x7f05000c;
			public const int bufferProgressBar = 0x7f05002e;
			public const int cadastrarButton = 0x7f050023;
			public const int campanhasListView = 0x7f050014;
			public const int cancelarAvaliacaoButton = 0x7f050034;
			public const int cancelarPainelButton = 0x7f05004e;
			public const int centralNotificacoesButton = 0x7f050038;
			public const int cepEditText = 0x7f050006;
			public const int cidadeEditText = 0x7f05000d;
			public const int cidadeTextView = 0x7f050055;
			public const int complementoEditText = 0x7f05000b;
			public const int confirmacaoSenhaEditText = 0x7f050012;
			public const int continuarPainelButton = 0x7f05004f;
			public const int controlsLayout = 0x7f05002a;
			public const int dataTextView = 0x7f05001e;
			public const int descricaoTextView = 0x7f05001a;
			public const int editarButton = 0x7f050057;
			public const int emailEditText = 0x7f050002;
			public const int emailTextView = 0x7f050053;
			public const int enderecoEditText = 0x7f050009;
			public const int enderecoLayout = 0x7f050008;
			public const int entrarButton = 0x7f050021;
			public const int enviarAvaliacaoButton = 0x7f050033;
			public const int enviarButton = 0x7f05004a;
			public const int estadoEditText = 0x7f05000e;
			public const int facebookButton = 0x7f050022;
			public const int facebookWebView = 0x7f050017;
			public const int faleConoscoButton = 0x7f05003a;
			public const int fecharMenuButton = 0x7f050037;
			public const int femininoRadioButton = 0x7f050005;
			public const int iniciarButton = 0x7f05002c;
			public const int landingWebView = 0x7f05001f;
			public const int logoutButton = 0x7f050058;
			public const int lyricsTextView = 0x7f050028;
			public const int masculinoRadioButton = 0x7f050004;
			public const int menuButton = 0x7f050025;
			public const int menuLayout = 0x7f050036;
			public const int meuPerfilButton = 0x7f05003b;
			public const int musicLayout = 0x7f050029;
			public const int musicaEditText = 0x7f050049;
			public const int musicaTextView = 0x7f05001b;
			public const int musicasFavoritasButton = 0x7f05003c;
			public const int musicasListView = 0x7f050047;
			public const int newsletterCheckBox = 0x7f05000f;
			public const int noArShareButton = 0x7f05002f;
			public const int nomeEditText = 0x7f050001;
			public const int nomeRadioTextView = 0x7f050018;
			public const int nomeTextView = 0x7f050052;
			public const int nota1RadioButton = 0x7f050041;
			public const int nota2RadioButton = 0x7f050042;
			public const int nota3RadioButton = 0x7f050043;
			public const int nota4RadioButton = 0x7f050044;
			public const int nota5RadioButton = 0x7f050045;
			public const int notaTextView = 0x7f05001d;
			public const int novaSenhaEditText = 0x7f050016;
			public const int numeroEditText = 0x7f05000a;
			public const int painelAvaliarMusicaLayout = 0x7f050031;
			public const int painelMensagemLayout = 0x7f05004c;
			public const int pararButton = 0x7f05002d;
			public const int pedidosListView = 0x7f050051;
			public const int pedidosMusicaButton = 0x7f05003d;
			public const int pedirMusicaButton = 0x7f050050;
			public const int politicasPrivacidadeButton = 0x7f05003e;
			public const int popupAnchorButton = 0x7f050026;
			public const int progressoBar = 0x7f05004b;
			public const int promocionaisCheckBox = 0x7f050010;
			public const int recuperarSenhaButton = 0x7f050024;
			public const int salvarButton = 0x7f050013;
			public const int senhaAtualEditText = 0x7f050015;
			public const int senhaEditText = 0x7f050011;
			public const int sobreButton = 0x7f050040;
			public const int telefoneEditText = 0x7f050003;
			public const int telefoneTextView = 0x7f050054;
			public const int termosUsoButton = 0x7f05003f;
			public const int textoMensagemTextView = 0x7f05004d;
			public const int textoTextView = 0x7f050059;
			public const int tituloTextView = 0x7f050019;
			public const int totalAudicaoTextView = 0x7f050056;
			public const int usuarioEditText = 0x7f050020;
			public const int validarCepButton = 0x7f050007;
			public const int versaoTextView = 0x7f05005a;
			public const int voltarButton = 0x7f050000;
			public const int volumeSeekBar = 0x7f050030;
			public const int votacaoSeekBar = 0x7f050032;
		}

		public partial class Layout
		{
			public const int CadastroView = 0x7f030000;
			public const int CampanhaView = 0x7f030001;
			public const int EditarCadastroView = 0x7f030002;
			public const int FBWebViewAuthActivity = 0x7f030003;
			public const int InitView = 0x7f030004;
			public const int ItemCampanha = 0x7f030005;
			public const int ItemMusicaAvaliada = 0x7f030006;
			public const int ItemMusicaPedida = 0x7f030007;
			public const int LandingView = 0x7f030008;
			public const int LoginView = 0x7f030009;
			public const int MainView = 0x7f03000a;
			public const int MusicasFavoritasView = 0x7f03000b;
			public const int NovoPedidoMusicaView = 0x7f03000c;
			public const int PainelMensagem = 0x7f03000d;
			public const int PedidosMusicaView = 0x7f03000e;
			public const int PerfilView = 0x7f03000f;
			public const int PoliticaPrivacidadeView = 0x7f030010;
			public const int RecuperarSenhaView = 0x7f030011;
			public const int SobreView = 0x7f030012;
			public const int TermosUsoView = 0x7f030013;
		}

		public partial class String
		{
			public const int app_name = 0x7f040000;
			public const int site = 0x7f040001;
		}
	}
}
