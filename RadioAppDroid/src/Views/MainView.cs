/*
 * Main radio player screen. It binds to a media player service, shows the song on air with or
 * without lyrics, and drives play, pause, volume, sharing and a slide-in side menu. OnCreate sets
 * the layout, builds the service intent and connection, registers the push SDK and sends device
 * and location tags. OnResume attaches the click, seek bar and view-model handlers and binds the
 * service, and OnPause detaches them. The nested connection class stores the binder on the
 * activity and forwards the service's state, failure and song events into the view model.
 * View-model property changes come back through ViewModel_PropertyChanged to resize the cover,
 * fade the rating panel and toggle buttons.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Core.ViewModels;
using Radio.App.Droid.Plugins.Media;
using Com.OneSignal;
using Radio.App.Model;
using Radio.App.Plugins.Analytics;
using Radio.App.Plugins.Device;
using Radio.App.Plugins.Media;
using Radio.App.Plugins.Social;
using Radio.App.Plugins.Store;
using Radio.App.Services;
using Radio.App.ViewModels;
using System.Threading;
using System.ComponentModel;
using Android.Animation;
using MvvmCross.Platform;
using Radio.App.Exception;
using Radio.App.Droid.Plugins.Notification;
using System.Collections.Generic;

namespace Radio.App.Droid.Views
{
    /// <summary>
    /// The activity is locked to portrait, and OnDestroy only tears down the player when
    /// RequestedOrientation is still Portrait.
    /// </summary>
    [Activity(Label = "MainView", Theme = "@style/Theme.Default", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainView : BaseView
    {
        /// <summary>
        /// Assigned by the connection's OnServiceConnected and null until then, so
        /// IniciarButton_Click and PararButton_Click can only reach the service once binding has
        /// completed.
        /// </summary>
        private MediaPlayerServiceBinder binder;
        /// <summary>
        /// Created once in OnCreate; the same instance is passed to BindService in OnResume and to
        /// UnbindService in OnDestroy, which requires the identical connection object.
        /// </summary>
        private MediaPlayerServiceConnection mediaPlayerServiceConnection;
        /// <summary>
        /// Explicit intent for the MediaPlayer service class, created in OnCreate before any await
        /// so it is already set when OnResume binds.
        /// </summary>
        private Intent mediaPlayerServiceIntent;

        /// <summary>
        /// Cover heights in pixels, each computed on first use and then reused, so later changes to
        /// the music or controls layout heights do not alter them.
        /// </summary>
        private int? alturaCapaSemLetra = null;
        private int? alturaCapaComLetra = null;

        /// <summary>
        /// True between OnServiceConnected and OnServiceDisconnected; the MediaFailed handler
        /// reports failures only while this is true.
        /// </summary>
        public bool isBound;
        /// <summary>
        /// Armed when a Facebook share throws BusinessException; the next PainelMensagemVisivel
        /// change clears it and runs the logout, so logout follows the error message panel.
        /// </summary>
        private bool executarLogout = false;

        #region ==================================================[     PROPRIEDADES     ]==================================================

        /// <summary>
        /// Hides the base property with the concrete type; the getter casts, so a base view model
        /// of any other type throws InvalidCastException.
        /// </summary>
        public new MainViewModel ViewModel 
        {
            get => (MainViewModel)base.ViewModel; 
            set => base.ViewModel = value; 
        }

        /// <summary>
        /// Each of these properties calls FindViewById on every access instead of caching the view,
        /// and they return null before SetContentView runs in OnCreate.
        /// </summary>
        private View ArtistaImageView => FindViewById<View>(Resource.Id.artistaImageView);
        private View PainelAvaliarView => FindViewById<View>(Resource.Id.painelAvaliarMusicaLayout);
        private View MusicView => FindViewById<View>(Resource.Id.musicLayout);
        private View ControlsView => FindViewById<View>(Resource.Id.controlsLayout);
        private TextView LyricsTextView => FindViewById<TextView>(Resource.Id.lyricsTextView);
        private Button IniciarButton => FindViewById<Button>(Resource.Id.iniciarButton);
        private Button PararButton => FindViewById<Button>(Resource.Id.pararButton);
        private SeekBar VolumeSeekBar => FindViewById<SeekBar>(Resource.Id.volumeSeekBar);
        private ImageButton MenuButton => FindViewById<ImageButton>(Resource.Id.menuButton);
        private ImageButton FecharMenuButton => FindViewById<ImageButton>(Resource.Id.fecharMenuButton);
        private Button AcaoAvaliarButton => FindViewById<Button>(Resource.Id.avaliarButtonAction);
        private Button AcaoCompartilharButton => FindViewById<Button>(Resource.Id.noArShareButton);
        /// <summary>
        /// Anchor view for the share popup built in ExecutarAcaoCompartilhar.
        /// </summary>
        private ImageButton popupAnchorButton => FindViewById<ImageButton>(Resource.Id.popupAnchorButton);

        // Menu Lateral
        private View MenuView => FindViewById<View>(Resource.Id.menuLayout);
        /// <summary>
        /// OnResume gives every side-menu button except FaleConosco the close handler; FaleConosco
        /// and AvaliarAplicativo also call FecharMenuButton_Click from their own handlers.
        /// </summary>
        private Button AvaliarAplicativoButton => FindViewById<Button>(Resource.Id.avaliarButton);
        private Button CentralNotificacoesButton => FindViewById<Button>(Resource.Id.centralNotificacoesButton);
        private Button FaleConoscoButton => FindViewById<Button>(Resource.Id.faleConoscoButton);
        private Button MeuPerfilButton => FindViewById<Button>(Resource.Id.meuPerfilButton);
        private Button MusicasFavoritasButton => FindViewById<Button>(Resource.Id.musicasFavoritasButton);
        private Button PedidosMusicaButton => FindViewById<Button>(Resource.Id.pedidosMusicaButton);
        private Button PoliticasPrivacidadeButton => FindViewById<Button>(Resource.Id.politicasPrivacidadeButton);
        private Button SobreButton => FindViewById<Button>(Resource.Id.sobreButton);
        private Button TermosUsoButton => FindViewById<Button>(Resource.Id.termosUsoButton);

        #endregion

        #region ==================================================[     NAVEGAÇÃO     ]==================================================

        /// <summary>
        /// While neither playing nor loading, back behaves normally. While playing or loading the
        /// home screen is brought forward and this activity stays alive, so OnDestroy does not
        /// release the player.
        /// </summary>
        public override void OnBackPressed()
        {
            if (ViewModel.PlayerState != MediaPlayerState.Tocando && ViewModel.PlayerState != MediaPlayerState.Buffering)
            {
                base.OnBackPressed();
            }
            else
            {
                // An ActionMain intent with CategoryHome opens the launcher, which sends this task
                // to the background without finishing the activity.
                Intent launcherIntent = new Intent(Intent.ActionMain);
                launcherIntent.AddCategory(Intent.CategoryHome);
                StartActivity(launcherIntent);
            }
        }

        #endregion

        #region ==================================================[     CICLO DE VIDA     ]==================================================

        protected override void OnDestroy()
        {
            // Because of the Portrait attribute on the class this check holds unless
            // RequestedOrientation is changed at runtime.
            if (RequestedOrientation == ScreenOrientation.Portrait)
            {
                // Release runs before UnbindService, while the binder still reaches the service;
                // if the service never connected the binder is null and the call is skipped.
                binder?.GetMediaPlayerService().Release();
                if (mediaPlayerServiceConnection != null)
                {
                    UnbindService(mediaPlayerServiceConnection);
                }
            }

            // The base call comes last, after the player has been released and unbound.
            base.OnDestroy();
        }

        protected override void OnPause()
        {
            // Every handler removed below matches one added in OnResume; C# events call a handler
            // once per subscription, so skipping a removal would stack duplicate calls on the next
            // resume.
            base.OnPause();

            // Tela
            AcaoCompartilharButton.Click -= AcaoCompartilharButton_Click;

            // Menu Lateral
            MenuButton.Click -= MenuButton_Click;
            FecharMenuButton.Click -= FecharMenuButton_Click;
            AvaliarAplicativoButton.Click -= FecharMenuButton_Click;
            CentralNotificacoesButton.Click -= FecharMenuButton_Click;
            MeuPerfilButton.Click -= FecharMenuButton_Click;
            MusicasFavoritasButton.Click -= FecharMenuButton_Click;
            PedidosMusicaButton.Click -= FecharMenuButton_Click;
            PoliticasPrivacidadeButton.Click -= FecharMenuButton_Click;
            SobreButton.Click -= FecharMenuButton_Click;
            TermosUsoButton.Click -= FecharMenuButton_Click;

            // ViewModel
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;

            // Services
            FaleConoscoButton.Click -= FaleConoscoButton_Click;
            AvaliarAplicativoButton.Click -= AvaliarAplicativoButton_Click;

            IniciarButton.Click -= IniciarButton_Click;
            PararButton.Click -= PararButton_Click;
            VolumeSeekBar.ProgressChanged -= VolumeSeekBar_ProgressChanged;


        }

        protected override void OnResume()
        {
            base.OnResume();

            // The lyrics layout is chosen only when a song with non-empty Letra is on air; a null
            // NoAr or Musica falls back to the layout without lyrics, the same test
            // ViewModel_PropertyChanged uses.
            if (ViewModel.NoAr == null || ViewModel.NoAr.Musica == null || string.IsNullOrEmpty(ViewModel.NoAr.Musica.Letra))
            {
                InicializarPlayerSemLetra();
            }
            else
            {
                InicializarPlayerComLetra();
            }

            // Unavailable actions are dimmed to 35% opacity but stay visible; the same 1f / 0.35f
            // pair is reapplied when the view model reports the matching property change.
            AcaoAvaliarButton.Alpha = (ViewModel.AcaoVotarDisponivel ? 1f : 0.35f);
            AcaoCompartilharButton.Alpha = (ViewModel.AcaoCompartilharDisponivel ? 1f : 0.35f);

            // Tela
            AcaoCompartilharButton.Click += AcaoCompartilharButton_Click;

            // Menu Lateral
            MenuButton.Click += MenuButton_Click;
            FecharMenuButton.Click += FecharMenuButton_Click;
            AvaliarAplicativoButton.Click += FecharMenuButton_Click;
            CentralNotificacoesButton.Click += FecharMenuButton_Click;
            MeuPerfilButton.Click += FecharMenuButton_Click;
            MusicasFavoritasButton.Click += FecharMenuButton_Click;
            PedidosMusicaButton.Click += FecharMenuButton_Click;
            PoliticasPrivacidadeButton.Click += FecharMenuButton_Click;
            SobreButton.Click += FecharMenuButton_Click;
            TermosUsoButton.Click += FecharMenuButton_Click;

            // ViewModel
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Services
            FaleConoscoButton.Click += FaleConoscoButton_Click;
            AvaliarAplicativoButton.Click += AvaliarAplicativoButton_Click;

            IniciarButton.Click += IniciarButton_Click;
            PararButton.Click += PararButton_Click;
            VolumeSeekBar.ProgressChanged += VolumeSeekBar_ProgressChanged;

            // Player
            BindService(mediaPlayerServiceIntent, mediaPlayerServiceConnection, Bind.AutoCreate);
        }

        /// <summary>
        /// Async void: the part after the awaited location lookup runs after OnCreate has returned,
        /// possibly after OnResume, so the push tags are sent later than the layout and service
        /// setup.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Configuração Inicial
            SetContentView(Resource.Layout.MainView);
            // Points the view model's share command at the same method the share button uses.
            this.ViewModel.CompartilharMusica = new MvxCommand(ExecutarAcaoCompartilhar);

            mediaPlayerServiceIntent = new Intent(ApplicationContext, typeof(MediaPlayer));
            // The connection keeps a reference to this activity so its callbacks can set binder
            // and isBound on it.
            mediaPlayerServiceConnection = new MediaPlayerServiceConnection(this);

            // Gives the push handler the view model before Init registers ExibirNotificacao as the
            // callback, so the callback can reach it.
            PushNotificationService.ViewModel = this.ViewModel;

            OneSignal.Init(PushNotificationService.ExibirNotificacao);
            OneSignal.EnableInAppAlertNotification(enable: true);

            // Each key is added at most once, so Dictionary.Add never meets a duplicate key here.
            var tags = new Dictionary<string, string>();

            // Device
            var deviceInfo = Mvx.Resolve<IDeviceInfoService>();
            tags.Add("device", deviceInfo.DeviceId);

            // Location
            var localizacao = await ViewModel.ObterLocalizacaoAsync();
            // With no location only the device tag is sent, and each location field is tagged only
            // when it is non-empty.
            if(localizacao != null)
            {
                if (!string.IsNullOrEmpty(localizacao.Pais)) tags.Add("pais", localizacao.Pais);
                if (!string.IsNullOrEmpty(localizacao.Cidade)) tags.Add("cidade", localizacao.Cidade);
                if (!string.IsNullOrEmpty(localizacao.Estado)) tags.Add("estado", localizacao.Estado);
                if (!string.IsNullOrEmpty(localizacao.CodigoPostal)) tags.Add("postal", localizacao.CodigoPostal);
            }

            OneSignal.SendTags(tags);


        }

        #endregion

        #region ==================================================[     SERVICES     ]==================================================

        /// <summary>
        /// Closes the side menu first, then asks the store service for the review flow with a null
        /// argument.
        /// </summary>
        private async void AvaliarAplicativoButton_Click(object sender, System.EventArgs e)
        {
            FecharMenuButton_Click(sender, e);
            await Mvx.Resolve<IStoreService>().ReviewAppAsync(null);
        }

        #endregion

        #region ==================================================[     PLAYER     ]==================================================

        /// <summary>
        /// Each progress change starts the service with an intent whose action and extra key are
        /// the same string; the value sent is ViewModel.Volume cast to float, not the seek bar's
        /// e.Progress.
        /// </summary>
        private void VolumeSeekBar_ProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            Console.WriteLine("VolumeSeekBar_ProgressChanged");
            var intent = new Intent("com.syvario.belbetor.action.VOLUME.URS");
            intent.SetClass(this, Java.Lang.Class.FromType(typeof(MediaPlayer)));
            intent.PutExtra("com.syvario.belbetor.action.VOLUME.URS", (float)this.ViewModel.Volume);
            this.StartService(intent);
        }

        /// <summary>
        /// Cover height without lyrics is the screen height minus the music panel, the controls and
        /// 25.5dp. Example: 1920px screen, music 400px, controls 300px, density 3 gives 76.5px
        /// truncated to 76, so 1920 - (400 + 300 + 76) = 1144px.
        /// </summary>
        private void InicializarPlayerSemLetra()
        {
            if (!alturaCapaSemLetra.HasValue)
            {
                var alturaMusica = MusicView.LayoutParameters.Height;
                var alturaControles = ControlsView.LayoutParameters.Height;
                var alturaReservada = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 25.5f, Resources.DisplayMetrics);
                var alturaScreen = Resources.DisplayMetrics.HeightPixels;
                alturaCapaSemLetra = alturaScreen - (alturaMusica + alturaControles + alturaReservada);
            }

            ArtistaImageView.LayoutParameters.Height = alturaCapaSemLetra.Value;
            // Gone rather than Invisible, so the hidden lyrics take no space below the cover.
            LyricsTextView.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Same calculation as the layout without lyrics but reserving 72dp. At density 3 that is
        /// 216px, so with the numbers above 1920 - (400 + 300 + 216) = 1004px, a smaller cover.
        /// </summary>
        private void InicializarPlayerComLetra()
        {
            if (!alturaCapaComLetra.HasValue)
            {
                var alturaMusica = MusicView.LayoutParameters.Height;
                var alturaControles = ControlsView.LayoutParameters.Height;
                var btnBack = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 72, Resources.DisplayMetrics);
                var alturaScreen = Resources.DisplayMetrics.HeightPixels;
                alturaCapaComLetra = alturaScreen - (alturaMusica + alturaControles + btnBack);
            }

            ArtistaImageView.LayoutParameters.Height = alturaCapaComLetra.Value;
            LyricsTextView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Links the bound service to the activity: it stores the binder and routes service events
        /// into the activity's view model and buttons.
        /// </summary>
        private class MediaPlayerServiceConnection : Java.Lang.Object, IServiceConnection
        {
            private MainView instance;
            public MediaPlayerServiceConnection(MainView mediaPlayer)
            {
                this.instance = mediaPlayer;
            }

            /// <summary>
            /// Only clears isBound; the binder field keeps its last reference.
            /// </summary>
            public void OnServiceDisconnected(ComponentName name)
            {
                this.instance.isBound = false;
            }

            /// <summary>
            /// A binder of any other type is ignored, which leaves binder null and isBound false.
            /// </summary>
            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                var mediaPlayerBinder = service as MediaPlayerServiceBinder;
                if (mediaPlayerBinder != null)
                {
                    this.instance.binder = mediaPlayerBinder;
                    this.instance.isBound = true;

                    // The handlers are subscribed before RestaurarEstadoPlayer, so any of these
                    // events it raises already reach the view model.
                    mediaPlayerBinder.GetMediaPlayerService().CurrentStateChanged += MediaPlayerServiceConnection_CurrentStateChanged;
                    mediaPlayerBinder.GetMediaPlayerService().MediaFailed += MediaPlayerServiceConnection_MediaFailed; 
                    mediaPlayerBinder.GetMediaPlayerService().MusicaAtualizada += MediaPlayerServiceConnection_MusicaAtualizada;

                    mediaPlayerBinder.GetMediaPlayerService().RestaurarEstadoPlayer();
                }
            }

            /// <summary>
            /// For a new song it stores NoAr, recomputes the available actions, invites a rating
            /// only when voting is available and always invites sharing. Any exception is reported
            /// to analytics under a fixed tag and swallowed, so it does not reach the service that
            /// raised the event.
            /// </summary>
            private void MediaPlayerServiceConnection_MusicaAtualizada(object sender, AoVivoEventArgs e)
            {
                try
                {
                    this.instance.ViewModel.NoAr = e.NoAr;
                    this.instance.ViewModel.AtualizarAcoesDisponiveis();

                    if (this.instance.ViewModel.AcaoVotarDisponivel)
                    {
                        this.instance.ViewModel.ExibirConviteParaAvaliarMusica();
                    }

                    this.instance.ViewModel.ExibirConviteParaCompartilharMusica();
                }
                catch (System.Exception ex)
                {
                    Mvx.Resolve<IAnalyticsService>().SendException("MAIN-VIEW-MUSICA-ATUALIZADA", ex);
                }
            }

            /// <summary>
            /// Failures are passed to the view model only while the activity is bound.
            /// </summary>
            private void MediaPlayerServiceConnection_MediaFailed(object sender, EventArgs e)
            {
                if (this.instance != null && this.instance.isBound)
                {
                    this.instance.ViewModel.InformarFalhaPlayer();
                }
            }

            /// <summary>
            /// Sets button visibility directly as well as through the property-change path, so the
            /// play and stop buttons still follow the player while OnPause has unsubscribed
            /// ViewModel_PropertyChanged.
            /// </summary>
            private void MediaPlayerServiceConnection_CurrentStateChanged(object sender, PlayerEventArgs e)
            {
                if (this.instance != null && this.instance.ViewModel != null)
                {
                    this.instance.ViewModel.PlayerState = e.PlayerState;
                    this.instance.ViewModel.AtualizarAcoesDisponiveis();

                    this.instance.IniciarButton.Visibility = this.instance.ViewModel.AcaoIniciarPlayerDisponivel ? ViewStates.Visible : ViewStates.Gone;
                    this.instance.PararButton.Visibility = this.instance.ViewModel.AcaoPararPlayerDisponivel ? ViewStates.Visible : ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// Implements IPlayerService with no behavior: Stop and Play do nothing, no event is raised
        /// inside the class, and CurrentPlayerState keeps its default because its private setter is
        /// never called.
        /// </summary>
        public class EmptyPlayerService : IPlayerService
        {
            public MediaPlayerState CurrentPlayerState { get; private set; }
            public double Volume { get; set; }

            public event EventHandler<PlayerEventArgs> VolumeChanged;
            public event EventHandler<PlayerEventArgs> CurrentStateChanged;
            public event EventHandler MediaFailed;

            public void Stop()
            {
            }

            public void Play(System.Uri streamingUri)
            {
            }
        }

        /// <summary>
        /// Asks the view model for the stream URL; if it is null or empty nothing happens.
        /// Otherwise the URL is set on the service before Play, which reads it.
        /// </summary>
        private async void IniciarButton_Click(object sender, System.EventArgs e)
        {
            var streamingUrl = await ViewModel.ObterUrlStreamAsync();
            if (!string.IsNullOrEmpty(streamingUrl))
            {
                binder.GetMediaPlayerService().StreamingUrl = streamingUrl;
                binder.GetMediaPlayerService().Play();
            }
        }


        /// <summary>
        /// Pauses the service through the binder; starting again goes through IniciarButton_Click,
        /// which fetches the URL anew.
        /// </summary>
        private void PararButton_Click(object sender, System.EventArgs e)
        {
            binder.GetMediaPlayerService().Pause();
        }

        /// <summary>
        /// Closes the menu, loads the radio info and opens an email app addressed to the support
        /// address with the subject "PLAYER ANDROID #" plus the radio name. Only
        /// ActivityNotFoundException is caught; errors from ObterInfoRadioAsync occur before the
        /// try and are not handled here.
        /// </summary>
        private async void FaleConoscoButton_Click(object sender, System.EventArgs e)
        {
            FecharMenuButton_Click(sender, e);

            var cancellationTokenSource = new CancellationTokenSource();

            // Inicializações basicas
            var appService = Mvx.Resolve<IAppService>();

            // Obtem informações basicas da radio
            var infoRadio = await appService.ObterInfoRadioAsync(cancellationTokenSource.Token);

            try
            {
                var endereco = infoRadio.Detalhe.EmailSuporte;
                var assunto = "PLAYER ANDROID #" + infoRadio.Detalhe.Nome;
                // ActionSendto with a mailto URI lets only email apps resolve the intent.
                var emailIntent = new Intent(Intent.ActionSendto, Android.Net.Uri.FromParts("mailto", endereco, null));

                emailIntent.PutExtra(Intent.ExtraSubject, assunto);
                StartActivity(emailIntent);
            }
            catch (ActivityNotFoundException)
            {
                // Shown when no activity can handle the mailto intent; the same message and
                // arguments appear in CompartilharEmail.
                ViewModel.ExibirPainelTemporario("Não encontramos um aplicativo de e-mail instalado. Verifique seus aplicativos e tente novamente.",
                                                 "Cancelar", "", 3);
            }
        }

        private void AcaoCompartilharButton_Click(object sender, System.EventArgs e)
        {
            ExecutarAcaoCompartilhar();
        }

        /// <summary>
        /// Builds the share popup. E-mail (id 1) and Facebook (id 2) are always listed; Twitter (id
        /// 3) and Google+ (id 4) appear only when an installed app whose package name contains the
        /// matching fragment can take a text/plain ActionSend. The fourth Add argument sets display
        /// order: E-mail 0, Facebook 1, Google+ 2, Twitter 3.
        /// </summary>
        private void ExecutarAcaoCompartilhar()
        {
            // With no song known there is nothing to share, so no popup opens.
            if (ViewModel.NoAr == null || ViewModel.NoAr.Musica == null)
            {
                return;
            }

            // Probe intent used only to ask the package manager which apps can share text; the
            // real share intent is built in CompartilharIntent.
            var shareIntent = new Intent(Intent.ActionSend);
            shareIntent.SetType("text/plain");
            shareIntent.PutExtra(Intent.ExtraSubject, "#CURTINDO");
            shareIntent.PutExtra(Intent.ExtraText, "#DROID");
            
            var resolveInfos = PackageManager.QueryIntentActivities(shareIntent, PackageInfoFlags.MatchDefaultOnly);
            var popup = new PopupMenu(this, this.popupAnchorButton);
            popup.MenuItemClick += popup_MenuItemClick;

            popup.Menu.Add(0, 1, 0, "E-mail");
            popup.Menu.Add(0, 2, 1, "Facebook");

            foreach (var info in resolveInfos)
            {
                var name = info.ActivityInfo.PackageName;
                if (name.Contains(".twitter"))
                {
                    // Several activities can come from one package, so FindItem keeps each extra
                    // entry from being added twice.
                    if (popup.Menu.FindItem(3) == null)
                    {
                        popup.Menu.Add(0, 3, 3, "Twitter");
                    }
                }
                else if (name.Contains(".android.apps.plus"))
                {
                    if (popup.Menu.FindItem(4) == null)
                    {
                        popup.Menu.Add(0, 4, 2, "Google+");
                    }
                }
            }

            popup.Show();
        }

        /// <summary>
        /// Maps the chosen id to a share method and awaits it; unknown ids do nothing. The progress
        /// indicator is shown during the await and cleared in finally even when the share throws.
        /// </summary>
        private async void popup_MenuItemClick(object sender, PopupMenu.MenuItemClickEventArgs e)
        {
            try
            {
                ViewModel.ProgressoVisivel = true;
                switch (e.Item.ItemId)
                {
                    case 1: await CompartilharEmail(); break;
                    case 2: await CompartilharFacebook(); break;
                    case 3: await CompartilharIntent(".twitter"); break;
                    case 4: await CompartilharIntent(".android.apps.plus"); break;
                }
            }
            finally
            {
                ViewModel.ProgressoVisivel = false;
            }
        }

        /// <summary>
        /// Repeats the probe query and starts the first activity whose package contains the
        /// fragment, pinned with SetPackage, then returns; with no match nothing opens. Example:
        /// title "Song", artist "Band", radio "Radio" gives subject "Song #Radio" and text
        /// "CURTINDO Song - Band #Radio #DROIDRadio".
        /// </summary>
        private async System.Threading.Tasks.Task CompartilharIntent(string packageName)
        {
            var cancellationTokenSource = new CancellationTokenSource();

            // Inicializações basicas
            var appService = Mvx.Resolve<IAppService>();

            // Obtem informações basicas da radio
            var infoRadio = await appService.ObterInfoRadioAsync(cancellationTokenSource.Token);
            
            var shareIntent = new Intent(Intent.ActionSend);
            shareIntent.SetType("text/plain");
            shareIntent.PutExtra(Intent.ExtraSubject, "#CURTINDO");
            shareIntent.PutExtra(Intent.ExtraText, "#DROID");

            var resolveInfos = PackageManager.QueryIntentActivities(shareIntent, PackageInfoFlags.MatchDefaultOnly);
            foreach (var info in resolveInfos)
            {
                if (info.ActivityInfo.PackageName.Contains(packageName))
                {
                    var intent = new Intent(Intent.ActionSend);
                    intent.SetType("text/plain");
                    intent.SetPackage(info.ActivityInfo.PackageName);
                    // NoAr and Musica are read after the awaited radio info load; the null check
                    // happened earlier, when the popup was opened.
                    intent.PutExtra(Intent.ExtraSubject, string.Format("{0} #{1}", ViewModel.NoAr.Musica.Titulo, infoRadio.Detalhe.Nome));
                    intent.PutExtra(Intent.ExtraText, string.Format("CURTINDO {1} - {2} #{0} #DROID{0}", infoRadio.Detalhe.Nome, ViewModel.NoAr.Musica.Titulo, ViewModel.NoAr.Musica.Artista));

                    StartActivity(intent);

                    return;
                }
            }
        }

        /// <summary>
        /// Opens an email app with an empty recipient so the user chooses it, using the same
        /// subject and text format as CompartilharIntent.
        /// </summary>
        private async System.Threading.Tasks.Task CompartilharEmail()
        {
            var cancellationTokenSource = new CancellationTokenSource();

            // Inicializações basicas
            var appService = Mvx.Resolve<IAppService>();

            // Obtem informações basicas da radio
            var infoRadio = await appService.ObterInfoRadioAsync(cancellationTokenSource.Token);

            try
            {
                var emailIntent = new Intent(Intent.ActionSendto, Android.Net.Uri.FromParts("mailto", "", null));

                emailIntent.PutExtra(Intent.ExtraSubject, string.Format("{0} #{1}", ViewModel.NoAr.Musica.Titulo, infoRadio.Detalhe.Nome));
                emailIntent.PutExtra(Intent.ExtraText, string.Format("CURTINDO {1} - {2} #{0} #DROID{0}", infoRadio.Detalhe.Nome, ViewModel.NoAr.Musica.Titulo, ViewModel.NoAr.Musica.Artista));
                
                StartActivity(emailIntent);
            }
            catch (ActivityNotFoundException)
            {
                ViewModel.ExibirPainelTemporario("Não encontramos um aplicativo de e-mail instalado. Verifique seus aplicativos e tente novamente.",
                                                 "Cancelar", "", 3);
            }
        }

        /// <summary>
        /// When not logged in to Facebook it only starts the login, and the user has to pick the
        /// share again afterwards. When logged in it posts the text and shows a temporary success
        /// or failure panel.
        /// </summary>
        private async System.Threading.Tasks.Task CompartilharFacebook()
        {
            if (ViewModel.LogadoFacebook)
            {
                var cancellationTokenSource = new CancellationTokenSource();

                // Inicializações basicas
                var appService = Mvx.Resolve<IAppService>();
                var facebookService = Mvx.Resolve<IFacebookService>();
                var infoRadio = await appService.ObterInfoRadioAsync(cancellationTokenSource.Token);

                try
                {
                    var sucesso = await facebookService.CompartilharAsync(string.Format("CURTINDO {1} - {2} #{0} #DROID{0}", infoRadio.Detalhe.Nome, ViewModel.NoAr.Musica.Titulo, ViewModel.NoAr.Musica.Artista));
                    if (sucesso)
                    {
                        ViewModel.ExibirPainelTemporario("Compartilhado com sucesso.", "Ok", "", 3);
                    }
                    else
                    {
                        ViewModel.ExibirPainelTemporario("Não foi possível concluir a atualização no Facebook. Se o erro persistir, por favor, nos contate pelo Fale Conosco.", "Ok", "", 3);
                    }
                }
                catch (BusinessException ex)
                {
                    // A BusinessException shows its message in a fixed panel and arms
                    // executarLogout, which ViewModel_PropertyChanged consumes on the next
                    // PainelMensagemVisivel change.
                    ViewModel.ExibirPainelFixo(ex.Message, "Ok", "");
                    executarLogout = true;
                }
            }
            else
            {
                ViewModel.LoginFacebook();
            }
        }

        #endregion

        #region ==================================================[     MENU     ]==================================================

        private void FecharMenuButton_Click(object sender, EventArgs e)
        {
            // Removes the tap-to-close handler added in MenuButton_Click, so repeated open and
            // close cycles do not stack it.
            MenuView.Click -= FecharMenuButton_Click;

            Point size = new Point();
            WindowManager.DefaultDisplay.GetSize(size);

            // Slides translationX from 0 to minus the screen width over 200ms; on a 1080px-wide
            // display that is 0 to -1080.
            var slideAnimator = ObjectAnimator
                                 .OfFloat(MenuView, "translationX", 0, size.X * -1);
            // The menu is set to Gone only when the slide ends, so the animation stays visible.
            slideAnimator.AnimationEnd += SlideAnimator_AnimationEnd;
            slideAnimator.SetDuration(200);
            slideAnimator.Start();
        }

        /// <summary>
        /// Opens the menu: it moves the view one screen width to the left before making it visible,
        /// then slides it to 0 over 200ms.
        /// </summary>
        private void MenuButton_Click(object sender, EventArgs e)
        {
            Point size = new Point();
            WindowManager.DefaultDisplay.GetSize(size);

            // Positioning off screen before setting Visible keeps the menu from appearing at its
            // previous translation before the slide starts.
            MenuView.TranslationX = (size.X * -1);
            MenuView.Visibility = ViewStates.Visible;

            var slideAnimator = ObjectAnimator
                                 .OfFloat(MenuView, "translationX", size.X * -1, 0);
            slideAnimator.SetDuration(200);
            slideAnimator.Start();

            // A tap on the open menu panel closes it; FecharMenuButton_Click removes this
            // subscription again.
            MenuView.Click += FecharMenuButton_Click;
        }

        private void SlideAnimator_AnimationEnd(object sender, EventArgs e)
        {
            MenuView.Visibility = ViewStates.Gone;
        }

        #endregion

        #region ==================================================[     NO AR     ]==================================================

        /// <summary>
        /// Reacts to view-model changes while resumed, matching the property name against each
        /// selected property. NoAr switches the cover layout, PainelAvaliarMusicaVisivel fades the
        /// rating panel, the action flags dim or toggle buttons, and PainelMensagemVisivel runs a
        /// pending logout.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals<MainViewModel>(m => m.NoAr))
            {
                if (ViewModel.NoAr == null || ViewModel.NoAr.Musica == null || string.IsNullOrEmpty(ViewModel.NoAr.Musica.Letra))
                {
                    InicializarPlayerSemLetra();
                }
                else
                {
                    InicializarPlayerComLetra();
                }
            }
            else if (e.PropertyName.Equals<MainViewModel>(m => m.PainelAvaliarMusicaVisivel))
            {
                if (ViewModel.PainelAvaliarMusicaVisivel)
                {
                    // Alpha is set to 0 before the panel becomes visible, so it does not flash at
                    // full opacity before the 250ms fade-in.
                    PainelAvaliarView.Alpha = 0;
                    PainelAvaliarView.Visibility = ViewStates.Visible;

                    ObjectAnimator
                    .OfFloat(PainelAvaliarView, "Alpha", 0, 1)
                    .SetDuration(250).Start();
                }
                else
                {
                    var fadeAnimator = ObjectAnimator
                                        .OfFloat(PainelAvaliarView, "Alpha", 1, 0);
                    fadeAnimator.SetDuration(250);
                    // Gone is applied only after the fade-out finishes, so the panel stays on
                    // screen while it fades.
                    fadeAnimator.AnimationEnd += (s, m) => 
                    {
                        PainelAvaliarView.Visibility = ViewStates.Gone;
                    };
                    fadeAnimator.Start();
                }
            }
            else if (e.PropertyName.Equals<MainViewModel>(m => m.AcaoCompartilharDisponivel))
            {
                AcaoCompartilharButton.Alpha = (ViewModel.AcaoCompartilharDisponivel ? 1f : 0.35f);
            }
            else if (e.PropertyName.Equals<MainViewModel>(m => m.AcaoVotarDisponivel))
            {
                AcaoAvaliarButton.Alpha = (ViewModel.AcaoVotarDisponivel ? 1f : 0.35f);
            }
            else if (e.PropertyName.Equals<MainViewModel>(m => m.AcaoIniciarPlayerDisponivel))
            {
                IniciarButton.Visibility = ViewModel.AcaoIniciarPlayerDisponivel ? ViewStates.Visible : ViewStates.Gone;
            }
            else if (e.PropertyName.Equals<MainViewModel>(m => m.AcaoPararPlayerDisponivel))
            {
                PararButton.Visibility = ViewModel.AcaoPararPlayerDisponivel ? ViewStates.Visible : ViewStates.Gone;
            }
            else if (e.PropertyName.Equals<MainViewModel>(m => m.PainelMensagemVisivel))
            {
                // The flag is cleared before the call, so the logout runs once per
                // BusinessException.
                if(executarLogout)
                {
                    executarLogout = false;
                    ViewModel.ExecutarLogout(false);
                }
            }
        }

        #endregion


    }
}
