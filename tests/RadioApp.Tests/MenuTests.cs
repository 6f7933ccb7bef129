/*
 * Opens each entry of the side menu on the player screen and checks the screen it reaches, then
 * that back returns to MainView. The menu is checked hidden at start, shown after menuButton, and
 * hidden again after fecharMenuButton. No one is logged in, so the profile, favourites and
 * requests entries all reach the login screen. The contact and rating entries send intents, to the
 * mail app and to the store, instead of opening a screen.
 */
using Xunit;

namespace Radio.App.Tests
{
    /// <summary>
    /// The side menu of the player screen: each entry opens its screen, and back comes back.
    /// </summary>
    public class MenuTests
    {
        [Fact]
        public void CadaEntradaAbreSuaTelaEVolta()
        {
            using (var telefone = new Telefone())
            {
                Assert.Contains("LinearLayout menuLayout [gone]", telefone.Tela);
                Assert.Contains("Button sobreButton \"Sobre\"", telefone.Fazer("tap menuButton"));
                Assert.Contains("LinearLayout menuLayout [gone]", telefone.Fazer("tap fecharMenuButton"));

                // Each pair is an entry button and the first line of the screen it must open.
                foreach (var (botao, tela) in new[]
                {
                    ("centralNotificacoesButton", "== CampanhaView"),
                    ("meuPerfilButton", "== LoginView"),
                    ("musicasFavoritasButton", "== LoginView"),
                    ("pedidosMusicaButton", "== LoginView"),
                    ("politicasPrivacidadeButton", "== PoliticaPrivacidadeView"),
                    ("termosUsoButton", "== TermosUsoView"),
                    ("sobreButton", "== SobreView"),
                })
                {
                    // The menu is opened again on each pass, because opening an entry leaves the
                    // menu.
                    telefone.Fazer("tap menuButton");
                    Assert.StartsWith(tela, telefone.Fazer("tap " + botao));
                    Assert.StartsWith("== MainView", telefone.Fazer("back"));
                }

                telefone.Fazer("tap menuButton");
                // The contact entry sends a mail intent whose subject carries the station name.
                Assert.Contains("-- enviado: Intent { act=android.intent.action.SENDTO dat=mailto:contato@estacaoaurora.example subject=\"PLAYER ANDROID #Estação Aurora\" }",
                    telefone.Fazer("tap faleConoscoButton"));
                telefone.Fazer("back", "tap menuButton");
                Assert.Contains("-- enviado: Intent { act=android.intent.action.VIEW dat=https://play.google.com/store/apps/details?id=com.estacaoaurora.app",
                    telefone.Fazer("tap avaliarButton"));
                // The check is made at the end, so an error from any step above would show.
                Assert.DoesNotContain("!! erro", telefone.Tela);
            }
        }
    }
}
