/*
 * Tests that drive the app's screens through a Telefone and check the text that each step returns:
 * a song request, favourite songs by rating, campaigns opened from the list or from a push, and
 * the fixed texts from the menu. Conta signs up a listener and logs in through the side menu, and
 * the song tests start from that login. Servidor is started and read directly, so campaign view
 * counts are compared before and after. Steps passed together to Fazer run in order, and the
 * returned string is the screen after the last one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Platform;
using Radio.App.Model;
using Radio.App.Services;
using Radio.App.ViewModels;
using Xunit;

namespace Radio.App.Tests
{
    /// <summary>
    /// The screens of songs, campaigns and the station's texts on the phone.
    /// </summary>
    public class ConteudoTests
    {
        /// <summary>
        /// Three submissions in one session: empty fields give both field messages, an unknown
        /// artist gives the not-found message, and a known artist and song lands on the requests
        /// list as its first row.
        /// </summary>
        [Fact]
        public async Task PedidoDeMusicaValidaEEntraNaLista()
        {
            // The returned e-mail is what EntrarPeloMenu logs in with, so the account exists
            // before the phone starts.
            var email = await Conta.CadastrarEEntrarAsync();
            using (var telefone = new Telefone())
            {
                Conta.EntrarPeloMenu(telefone, email, "pedidosMusicaButton");
                Assert.StartsWith("== NovoPedidoMusicaView", telefone.Fazer("tap pedirMusicaButton"));
                Assert.Contains("\"- Informe o nome da banda ou artísta / - Informe o nome da música\"", telefone.Fazer("tap enviarButton"));

                // The message panel is closed first, so the fields can be typed and the next check
                // sees only the new message.
                telefone.Fazer("tap cancelarPainelButton", "type artistaEditText Ninguém", "type musicaEditText Canção Nenhuma");
                Assert.Contains("\"Não encontramos a banda ou artista informado. Verifique a escrita e tente novamente.\"", telefone.Fazer("tap enviarButton"));

                telefone.Fazer("tap cancelarPainelButton", "type artistaEditText Os Ventanias", "type musicaEditText Noite de São João");
                // The screen is kept so one result can show both that the view changed and that
                // the new request is listed.
                var tela = telefone.Fazer("tap enviarButton");
                Assert.StartsWith("== PedidosMusicaView", tela);
                Assert.Contains("1. \"Noite de São João\" | \"Os Ventanias\"", tela);
            }
        }

        [Fact]
        public async Task FavoritasListamAsMusicasDeCadaNota()
        {
            var email = await Conta.CadastrarEEntrarAsync();
            // The two ratings are stored through the service from the container before the phone
            // opens, so the favourites screen can find them when it loads.
            var musicas = Mvx.Resolve<IMusicaService>();
            await musicas.AvaliarAsync(new Musica { Titulo = "Luz da Manhã", Artista = "Banda Maré Alta" }, 5, Conta.Nenhum);
            await musicas.AvaliarAsync(new Musica { Titulo = "Chão Batido", Artista = "Trio Candeia" }, 3, Conta.Nenhum);

            using (var telefone = new Telefone())
            {
                Conta.EntrarPeloMenu(telefone, email, "musicasFavoritasButton");
                Assert.StartsWith("== MusicasFavoritasView", telefone.Tela);
                // The screen opens with rating 1 checked and no numbered row, because no song in
                // this test has that rating.
                Assert.Contains("[x] RadioButton nota1RadioButton", telefone.Tela);
                Assert.DoesNotContain("1. \"", telefone.Tela);

                // Checking rating 5 unchecks rating 1 and lists only the song rated 5; the song
                // rated 3 is missing until rating 3 is checked.
                var tela = telefone.Fazer("check nota5RadioButton");
                Assert.Contains("[ ] RadioButton nota1RadioButton", tela);
                Assert.Contains("1. \"Luz da Manhã\" | \"Banda Maré Alta\" | \"5\"", tela);
                Assert.DoesNotContain("Chão Batido", tela);
                Assert.Contains("1. \"Chão Batido\" | \"Trio Candeia\" | \"3\"", telefone.Fazer("check nota3RadioButton"));
            }

            // Two reloads that overlap (the rating switched twice quickly) each fill their own list.
            var favoritas = new MusicasFavoritasViewModel();
            // The rating-5 load is started but not awaited before the rating-3 load begins, so
            // both run at once. Afterwards the list must hold the rating-3 song and no entry of
            // any other rating.
            var cinco = favoritas.AtualizaListaMusicas(5);
            await Task.WhenAll(cinco, favoritas.AtualizaListaMusicas(3));
            Assert.Contains(favoritas.Musicas, m => m.Musica == "Chão Batido");
            Assert.All(favoritas.Musicas, m => Assert.Equal(3, m.Nota));
        }

        /// <summary>
        /// A campaign picked from the list, or sent by push, opens its landing page; the view is
        /// counted on the server and the page's load reported.
        /// </summary>
        [Fact]
        public void CampanhaAbreSuaPaginaPelaListaEPeloPush()
        {
            // The counts are read before the taps, so the checks depend only on the views made
            // here. GetValueOrDefault gives 0 when a campaign has not been viewed yet.
            var servidor = Servidor.Iniciar();
            var vistas = servidor.Visualizacoes.GetValueOrDefault("verao");
            var shows = servidor.Visualizacoes.GetValueOrDefault("show");
            using (var telefone = new Telefone())
            {
                telefone.Fazer("tap menuButton");
                var tela = telefone.Fazer("tap centralNotificacoesButton");
                Assert.Contains("1. \"Verão Aurora\" | \"Ouça a Aurora e concorra a um fim de semana na praia.\"", tela);
                Assert.Contains("3. \"Clube de vantagens\"", tela);

                // Item 1 is the first row, "Verão Aurora", and its landing page is served by the
                // test server.
                tela = telefone.Fazer("item campanhasListView 1");
                Assert.StartsWith("== LandingView", tela);
                Assert.Contains("tituloTextView \"Verão Aurora\"", tela);
                Assert.Contains("WebView landingWebView " + servidor.UrlBase + "campanhas/verao", tela);
                Assert.Equal(vistas + 1, servidor.Visualizacoes["verao"]);
                // The load event is logged with the page address and SUCESSO once the page
                // finishes loading.
                Assert.Contains("-- log: ANALYTICS: EVENT LANDING-PAGE " + servidor.UrlBase + "campanhas/verao SUCESSO", telefone.Fazer("log"));

                // The third campaign's page is at an outside address, so only the event and the
                // address are checked, not whether the load succeeded.
                Assert.Contains("-- log: ANALYTICS: EVENT LANDING-PAGE https://example.com/aurora/clube ", telefone.Fazer("back", "item campanhasListView 3", "log"));

                // Two backs leave the landing page and the list; the push text carries the
                // campaign key, title and address split by "|".
                tela = telefone.Fazer("back", "back", "push CAMPAIGN-CMD=show|Show na praça|" + servidor.UrlBase + "campanhas/show");
                Assert.StartsWith("== LandingView", tela);
                Assert.Contains("tituloTextView \"Show na praça\"", tela);
                Assert.Equal(shows + 1, servidor.Visualizacoes["show"]);

                // With the server down the list says so instead of stopping the app.
                telefone.Fazer("back", "tap menuButton");
                // The server is stopped only after the menu is open, so the tap on the campaigns
                // entry is what hits the missing server.
                servidor.Parar();
                try
                {
                    tela = telefone.Fazer("tap centralNotificacoesButton");
                    Assert.Contains("textoMensagemTextView \"Ocorreu um erro interno", tela);
                    Assert.DoesNotContain("!! erro", tela);
                }
                finally
                {
                    // The server is started again even when an assertion fails, because the tests
                    // that follow need it.
                    servidor.Iniciar();
                }
            }
        }

        [Fact]
        public void TermosPoliticaESobreMostramSeusTextos()
        {
            // Each text is opened from the menu and checked by its opening words; the privacy text
            // is also checked by its closing words.
            using (var telefone = new Telefone())
            {
                telefone.Fazer("tap menuButton");
                Assert.Contains("textoTextView \"Ao usar o aplicativo da Estação Aurora você concorda", telefone.Fazer("tap termosUsoButton"));
                telefone.Fazer("back", "tap menuButton");
                var tela = telefone.Fazer("tap politicasPrivacidadeButton");
                Assert.Contains("textoTextView \"Política de Privacidade / A Estação Aurora guarda seu nome", tela);
                Assert.Contains("pelo Fale Conosco.\"", tela);
                telefone.Fazer("back", "tap menuButton");
                Assert.Contains("versaoTextView \"1.0.0.0\"", telefone.Fazer("tap sobreButton"));
            }
        }
    }
}
