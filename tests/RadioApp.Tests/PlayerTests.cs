/*
 * Tests for the player screen and the player service on a Telefone, together with a few view model
 * checks. EntrarAsync signs up and logs in a listener and leaves the phone on the player. NoAr
 * sets the server clock so that a chosen song is on air while the action runs. The tests read the
 * server's counters, such as listening seconds, stream requests and ratings, to check what the app
 * sent. Server flags changed by a test are put back in a finally block, because later tests share
 * the same server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RadioApi;
using Xunit;

namespace Radio.App.Tests
{
    /// <summary>
    /// The player screen and the player service, on the phone: play and stop, what is on air,
    /// volume, rating and sharing the song, and the player from outside the app.
    /// </summary>
    public class PlayerTests
    {
        /// <summary>
        /// A listener signed up on the server and logged in on the phone, back on the player.
        /// </summary>
        internal static async Task<string> EntrarAsync(Telefone telefone)
        {
            // Logging in through the profile entry opens the profile screen; back returns to the
            // player, so callers start from MainView.
            var email = await Conta.CadastrarEEntrarAsync();
            Assert.StartsWith("== PerfilView", Conta.EntrarPeloMenu(telefone, email, "meuPerfilButton"));
            Assert.StartsWith("== MainView", telefone.Fazer("back"));
            return email;
        }

        /// <summary>
        /// Moves the station's playlist to the start of this entry while the action runs.
        /// </summary>
        internal static void NoAr(string nome, Action acao)
        {
            var servidor = Servidor.Iniciar();
            // The start of the named entry is the sum of the lengths of the entries before it. For
            // example, entries of 180 and 240 seconds before it give 420, and the clock is set to
            // 421 s after midnight, one second into that song. A name not in the playlist gives
            // the sum of every entry.
            var inicio = servidor.Programacao.TakeWhile(f => f.Nome != nome).Sum(f => f.Segundos);
            servidor.Agora = () => DateTime.Today.AddSeconds(inicio + 1);
            try
            {
                acao();
            }
            finally
            {
                // The real clock is restored in finally, even when the action fails.
                servidor.Agora = () => DateTime.Now;
            }
        }

        [Fact]
        public async Task TocaParaEContaOTempoOuvido()
        {
            var servidor = Servidor.Iniciar();
            using (var telefone = new Telefone())
            {
                var email = await EntrarAsync(telefone);
                // The listener's id, together with today's date, is the key of the listening
                // seconds in Audicoes.
                var ouvinte = servidor.Ouvintes.First(o => o.Email == email).Id;

                NoAr("Duo Horizonte - Céu de Agosto", () =>
                {
                    // What is counted lies within what the test saw go by.
                    var relogio = Stopwatch.StartNew();
                    // Playing shows stop, hides start, plays the server stream at full volume, and
                    // posts an ongoing notification with a stop action.
                    var tela = telefone.Fazer("tap iniciarButton");
                    Assert.Contains("Button pararButton \"Parar\"", tela);
                    Assert.Contains("Button iniciarButton [gone]", tela);
                    Assert.Contains("-- som: " + servidor.UrlBase + "aovivo/stream volume 100%", tela);
                    Assert.Matches("-- notificação 1: .* \\[em andamento\\] ações: Parar", tela);

                    // Two seconds of listening pass before the song's title is expected in the
                    // notification.
                    telefone.Fazer("wait 2");
                    telefone.EsperarAte("-- notificação 1: \"Céu de Agosto\" \"Duo Horizonte\"");
                    tela = telefone.Fazer("tap pararButton");
                    Assert.Contains("Button iniciarButton \"Iniciar\"", tela);
                    Assert.DoesNotContain("-- som:", tela);
                    Assert.Contains("-- notificação 1: \"Céu de Agosto\" \"Duo Horizonte\" ações: Iniciar", tela);
                    // The counted seconds must be at least the 2 waited and no more than the whole
                    // seconds the stopwatch has seen since play.
                    Assert.InRange(servidor.Audicoes[(ouvinte, DateTime.Today)], 2, (int)relogio.Elapsed.TotalSeconds);

                    // A second play of about one second brings the day's total to at least 3.
                    telefone.Fazer("tap iniciarButton", "wait 1", "tap pararButton");
                    Assert.InRange(servidor.Audicoes[(ouvinte, DateTime.Today)], 3, (int)relogio.Elapsed.TotalSeconds);
                });
                // The total is shown on the profile as minutes and seconds, so 125 s reads "02m05s
                // de programação".
                var total = servidor.Audicoes[(ouvinte, DateTime.Today)];
                telefone.Fazer("tap menuButton");
                Assert.Contains(string.Format("totalAudicaoTextView \"{0:00}m{1:00}s de programação\"", total / 60, total % 60), telefone.Fazer("tap meuPerfilButton"));
            }
        }

        [Fact]
        public void StreamForaDoArTentaCincoVezesEAvisa()
        {
            var servidor = Servidor.Iniciar();
            // With the stream off, each request fails; the flag is set back in finally.
            servidor.Transmitindo = false;
            try
            {
                using (var telefone = new Telefone())
                {
                    var pedidos = servidor.PedidosStream;
                    var tela = telefone.Fazer("tap iniciarButton");
                    Assert.Contains("\"Perdemos a comunicação com o nosso streaming.", tela);
                    Assert.Contains("Button iniciarButton \"Iniciar\"", tela);
                    // Five stream requests are made by this single tap before the warning.
                    Assert.Equal(5, servidor.PedidosStream - pedidos);
                }
            }
            finally
            {
                servidor.Transmitindo = true;
            }
        }

        [Fact]
        public void MusicaNoArChegaATelaEANotificacao()
        {
            using (var telefone = new Telefone())
            {
                NoAr("Banda Maré Alta - Luz da Manhã", () =>
                {
                    telefone.Fazer("tap iniciarButton");
                    // Waits for both the title on screen and the song in the notification.
                    var tela = telefone.EsperarAte("TextView tituloTextView \"Luz da Manhã\"", "-- notificação 1: \"Luz da Manhã\"");
                    Assert.Contains("TextView tituloTextView \"Luz da Manhã\"", tela);
                    Assert.Contains("TextView lyricsTextView \"Abre a janela que o dia chegou / ", tela);
                    Assert.Contains("-- notificação 1: \"Luz da Manhã\" \"Banda Maré Alta\"", tela);

                    // The player screen opened again from the notification shows the song playing.
                    Assert.Contains("TextView tituloTextView \"Luz da Manhã\"", telefone.Fazer("home", "notification 1 tap"));
                });
                // The clock moves while the radio plays, so the new song arrives without a tap;
                // this one has no lyrics, so the lyrics view is gone.
                NoAr("Os Ventanias - Noite de São João", () =>
                {
                    var tela = telefone.EsperarAte("TextView tituloTextView \"Noite de São João\"", "-- notificação 1: \"Noite de São João\"");
                    Assert.Contains("TextView tituloTextView \"Noite de São João\"", tela);
                    Assert.Contains("TextView lyricsTextView [gone]", tela);
                    Assert.Contains("-- notificação 1: \"Noite de São João\" \"Os Ventanias\"", tela);
                });
            }
        }

        /// <summary>
        /// The player invites to ask for a song 6 days after the last invite; a new song invites
        /// to rate it 8 days after the last invite (7 are not enough), and to share it 10 days
        /// after; one invite at a time.
        /// </summary>
        [Fact]
        public void ConvitesDaMusicaSeguemSeusDias()
        {
            string pasta;
            using (var telefone = new Telefone())
                pasta = telefone.Pasta;

            {
                // An ask-for-a-song invite last shown 6 days ago is due; no one is logged in, so
                // continuing leads to the login screen.
                InicioTests.Guardar(pasta, "LAST-MUSIC-ASK-REMINDER", DateTime.Now.Date.AddDays(-6));
                using (var outro = new Telefone(pasta))
                {
                    Assert.Contains("\"Qual música gostaria de ouvir? Clique no menu ao lado do logo da rádio e peça sua música.\"", outro.Tela);
                    Assert.StartsWith("== LoginView", outro.Fazer("tap continuarPainelButton"));
                }

                // Each row gives the days since the last rate invite and since the last share
                // invite, then the expected text. With 7 and 9 nothing is due; with 8 and 10 both
                // are due but only the rate invite shows; with 7 and 10 the share invite shows.
                foreach (var (avaliar, compartilhar, convite) in new[]
                {
                    (7, 9, null),
                    (8, 10, "Curtindo essa música? Clique no 'coração' e deixe sua avaliação."),
                    (7, 10, "Que tal compartilhar com os amigos?"),
                })
                {
                    // Both dates are rewritten before each new phone, so a start does not see the
                    // dates left by the previous round.
                    InicioTests.Guardar(pasta, "LAST-MUSIC-EVAL-REMINDER", DateTime.Now.Date.AddDays(-avaliar));
                    InicioTests.Guardar(pasta, "LAST-MUSIC-SHARE-REMINDER", DateTime.Now.Date.AddDays(-compartilhar));
                    using (var outro = new Telefone(pasta))
                    {
                        NoAr("Clara Serena - Estrada de Terra", () =>
                        {
                            outro.Fazer("tap iniciarButton");
                            var tela = outro.EsperarAte("TextView tituloTextView \"Estrada de Terra\"");
                            // No expected invite means the message panel must stay hidden.
                            if (convite == null)
                                Assert.Contains("LinearLayout painelMensagemLayout [gone]", tela);
                            else
                                Assert.Contains("TextView textoMensagemTextView \"" + convite + "\"", tela);
                        });
                    }
                }
            }
        }

        [Fact]
        public void BarraDeVolumeMudaOVolumeDoPlayer()
        {
            using (var telefone = new Telefone())
            {
                telefone.Fazer("tap iniciarButton");
                // Moving the seek bar sets the playing volume to the same percentage.
                Assert.Contains("volume 40%", telefone.Fazer("type volumeSeekBar 40"));
            }
        }

        [Fact]
        public async Task AvaliarPedeLoginDepoisGuardaANotaUmaVez()
        {
            var servidor = Servidor.Iniciar();
            using (var telefone = new Telefone())
            {
                // Rating without being logged in leads to the login screen.
                Assert.StartsWith("== LoginView", telefone.Fazer("tap avaliarButtonAction"));
                telefone.Fazer("back");

                var email = await EntrarAsync(telefone);
                var ouvinte = servidor.Ouvintes.First(o => o.Email == email).Id;
                NoAr("Duo Horizonte - Céu de Agosto", () =>
                {
                    telefone.Fazer("tap iniciarButton");
                    telefone.EsperarAte("TextView tituloTextView \"Céu de Agosto\"");
                    // The rating panel opens at 0 of 5.
                    Assert.Contains("SeekBar votacaoSeekBar 0/5", telefone.Fazer("tap avaliarButtonAction"));
                    // Sending 0 closes the panel and stores no rating for this listener.
                    Assert.Contains("LinearLayout painelAvaliarMusicaLayout [gone]", telefone.Fazer("tap enviarAvaliacaoButton"));
                    Assert.DoesNotContain(servidor.Avaliacoes, a => a.Ouvinte == ouvinte);

                    telefone.Fazer("tap avaliarButtonAction", "type votacaoSeekBar 4");
                    var tela = telefone.Fazer("tap enviarAvaliacaoButton");
                    Assert.Contains("TextView textoMensagemTextView \"Obrigado pela sua avaliação\"", tela);
                    // After a rating, the rate button is greyed out, so the same song cannot be
                    // rated twice.
                    Assert.Contains("Button avaliarButtonAction \"Avaliar\" [apagado]", tela);
                    Assert.Contains(servidor.Avaliacoes, a => a.Ouvinte == ouvinte && a.Musica == "Céu de Agosto" && a.Nota == 4);
                });
            }
        }

        [Fact]
        public void CompartilharEnviaAMusicaPeloAppEscolhido()
        {
            // The listed packages make the share menu offer e-mail, Facebook and Twitter.
            using (var telefone = new Telefone(ajustes: new Dictionary<string, string>
            {
                { "RADIO_DEVICE_PACKAGES", "com.android.vending,com.android.chrome,com.google.android.gm,com.twitter.android" },
            }))
            {
                // With no song known there is nothing to share.
                Assert.DoesNotContain("-- popup:", telefone.Fazer("tap noArShareButton"));
                NoAr("Trio Candeia - Chão Batido", () =>
                {
                    telefone.Fazer("tap iniciarButton");
                    telefone.EsperarAte("TextView tituloTextView \"Chão Batido\"");
                    Assert.Contains("-- popup: 1. E-mail  2. Facebook  3. Twitter", telefone.Fazer("tap noArShareButton"));
                    // Sharing by e-mail sends a mail intent with the song, the artist and the
                    // station name.
                    Assert.Contains("-- enviado: Intent { act=android.intent.action.SENDTO dat=mailto: subject=\"Chão Batido #Estação Aurora\" text=\"CURTINDO Chão Batido - Trio Candeia #Estação Aurora",
                        telefone.Fazer("item popup 1"));
                    telefone.Fazer("back", "tap noArShareButton");
                    // Twitter gets a plain-text send aimed at its package.
                    Assert.Contains("-- enviado: Intent { act=android.intent.action.SEND typ=text/plain pkg=com.twitter.android", telefone.Fazer("item popup 3"));
                    telefone.Fazer("back", "tap noArShareButton");
                    // Facebook opens a web view on its login dialog.
                    Assert.Contains("WebView facebookWebView https://www.facebook.com/dialog/oauth?client_id=", telefone.Fazer("item popup 2"));
                });
            }
        }

        /// <summary>
        /// Stopped, back closes the player, so the app's icon starts the app again; playing or
        /// loading, it goes to the home screen and the radio goes on.
        /// </summary>
        [Fact]
        public void VoltarParadoFechaOPlayerETocandoSegueTocando()
        {
            var servidor = Servidor.Iniciar();
            using (var telefone = new Telefone())
            {
                telefone.Fazer("log");
                Assert.StartsWith("== tela inicial do telefone", telefone.Fazer("back"));
                // Back while stopped closed the player, so "open" starts the app again, as the
                // splash view in the log shows.
                Assert.StartsWith("== MainView", telefone.Fazer("open"));
                Assert.Contains("-- log: ANALYTICS: VIEW APP/SPLASH", telefone.Fazer("log"));
                telefone.Fazer("tap iniciarButton");
                var tela = telefone.Fazer("back");
                Assert.StartsWith("== tela inicial do telefone", tela);
                // Back while playing leaves the phone on its home screen with the sound still
                // going.
                Assert.Contains("-- som:", tela);

                // Loading, with the stream held back: the radio plays once the stream answers.
                telefone.Fazer("open", "tap pararButton");
                // The server holds back the stream, so play leaves the player loading; the flag is
                // cleared in finally.
                servidor.SegurandoStream = true;
                try
                {
                    Assert.Contains("Button pararButton \"Parar\"", telefone.Fazer("tap iniciarButton"));
                    tela = telefone.Fazer("back");
                    Assert.StartsWith("== tela inicial do telefone", tela);
                    // While loading there is no sound yet, even on the home screen.
                    Assert.DoesNotContain("-- som:", tela);
                }
                finally
                {
                    servidor.SegurandoStream = false;
                }
                // Once the stream is released, the sound starts with the app in the background.
                Assert.Contains("-- som:", telefone.EsperarAte("-- som:"));
            }
        }

        /// <summary>
        /// Media buttons, the notification's actions and the audio focus act on the player with
        /// the app in the background.
        /// </summary>
        [Fact]
        public void PlayerObedeceDeForaDoApp()
        {
            using (var telefone = new Telefone())
            {
                telefone.Fazer("tap iniciarButton", "type volumeSeekBar 80");
                telefone.Fazer("home");
                // The first play/pause pauses the radio; the second resumes it at the 80% set
                // before.
                Assert.DoesNotContain("-- som:", telefone.Fazer("media playpause"));
                Assert.Contains("volume 80%", telefone.Fazer("media playpause"));
                Assert.DoesNotContain("-- som:", telefone.Fazer("media stop"));
                Assert.Contains("-- som:", telefone.Fazer("media play"));
                Assert.Contains("ações: Iniciar", telefone.Fazer("notification 1 Parar"));
                Assert.Contains("ações: Parar", telefone.Fazer("notification 1 Iniciar"));
                // A transient focus loss mutes to 0%, a duck lowers to 10%, and a gain sets 100%
                // rather than the 80% chosen earlier.
                Assert.Contains("volume 0%", telefone.Fazer("focus transient"));
                Assert.Contains("volume 10%", telefone.Fazer("focus duck"));
                Assert.Contains("volume 100%", telefone.Fazer("focus gain"));
                // A full focus loss stops the sound.
                Assert.DoesNotContain("-- som:", telefone.Fazer("focus loss"));
                Assert.DoesNotContain("!! erro", telefone.Tela);

                // Paused, the player has given the audio focus back.
                Assert.Contains("?? nenhum app tem o foco de áudio", telefone.Fazer("focus gain"));
            }
        }

        /// <summary>
        /// While buffering only stop is offered; stopped, only play; playing, stop, share and
        /// voting while the song on air is not rated yet.
        /// </summary>
        [Fact]
        public async Task AcoesSeguemOEstadoDoPlayer()
        {
            // A session is opened first, because the view model is built here directly, without a
            // phone.
            await Conta.AbrirSessaoAsync();
            var player = new Radio.App.ViewModels.MainViewModel();
            // A song is placed on air, so sharing and voting depend only on the player state and
            // the rated flag.
            player.NoAr = new Radio.App.Model.NoAr { Musica = new Radio.App.Model.Musica { Titulo = "Céu de Agosto" } };

            player.PlayerState = Radio.App.Plugins.Media.MediaPlayerState.Buffering;
            player.AtualizarAcoesDisponiveis();
            // The tuple order is start, stop, buffer progress, share and vote; while buffering
            // only stop and the progress are on.
            Assert.Equal((false, true, true, false, false), (player.AcaoIniciarPlayerDisponivel, player.AcaoPararPlayerDisponivel, player.ProgressoBufferVisivel, player.AcaoCompartilharDisponivel, player.AcaoVotarDisponivel));

            player.PlayerState = Radio.App.Plugins.Media.MediaPlayerState.Tocando;
            player.AtualizarAcoesDisponiveis();
            Assert.Equal((false, true, false, true, true), (player.AcaoIniciarPlayerDisponivel, player.AcaoPararPlayerDisponivel, player.ProgressoBufferVisivel, player.AcaoCompartilharDisponivel, player.AcaoVotarDisponivel));

            // Once the song is rated, only voting is removed; stop and share stay on.
            player.NoAr.Musica.AvaliacaoRealizada = true;
            player.AtualizarAcoesDisponiveis();
            Assert.False(player.AcaoVotarDisponivel);

            player.PlayerState = Radio.App.Plugins.Media.MediaPlayerState.Parado;
            player.AtualizarAcoesDisponiveis();
            // When stopped, only start is on.
            Assert.Equal((true, false, false, false, false), (player.AcaoIniciarPlayerDisponivel, player.AcaoPararPlayerDisponivel, player.ProgressoBufferVisivel, player.AcaoCompartilharDisponivel, player.AcaoVotarDisponivel));
        }
    }
}
