/*
 * Checks what happens when the app starts on the phone: the main screen and its location tags, the
 * update panels, the screen shown with no server, and the invite to rate the app. A Telefone
 * created with an earlier phone's Pasta reuses that folder, so a test can start the app several
 * times with its stored settings. Guardar rewrites a date in the folder's settings.json between
 * starts, which lets a test set how long ago a panel was last shown. The server's current version
 * is changed for one test and restored in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Radio.App.Tests
{
    /// <summary>
    /// The start of the app on the phone: from the launcher, through its panels, to the player.
    /// </summary>
    public class InicioTests
    {
        [Fact]
        public void AbreASessaoEChegaAoPlayer()
        {
            var servidor = Servidor.Iniciar();
            // A fixed device id lets the test find the session that this start opened on the
            // server.
            using (var telefone = new Telefone(ajustes: new Dictionary<string, string> { { "RADIO_DEVICE_ID", "inicio-sessao" } }))
            {
                Assert.StartsWith("== MainView", telefone.Tela);
                Assert.Contains("nomeRadioTextView \"Estação Aurora\"", telefone.Tela);
                Assert.Contains("Button iniciarButton \"Iniciar\"", telefone.Tela);
                Assert.Contains("-- tags: cidade=São Paulo, device=inicio-sessao, estado=SP, pais=BR, postal=01310-100", telefone.Tela);
                // The session opened at start has the device id and no listener, because no one
                // has logged in.
                Assert.Contains(servidor.Sessoes.Values, s => s.Dispositivo == "inicio-sessao" && s.Ouvinte == null);
                Assert.DoesNotContain("!! erro", telefone.Tela);
            }
        }

        [Fact]
        public void AtualizacaoEhOpcionalNaPrimeiraVezEObrigatoriaDepois()
        {
            var servidor = Servidor.Iniciar();
            var versao = servidor.Estacao.VersaoAtual;
            // The server reports a newer version than the app; the old value is put back in
            // finally, so later tests see no update.
            servidor.Estacao.VersaoAtual = "1.1.0.0";
            try
            {
                string pasta;
                using (var telefone = new Telefone())
                {
                    pasta = telefone.Pasta;
                    Assert.Contains("\"Temos uma atualização para o app. Atualizar agora?\"", telefone.Tela);
                    // The first time, the update panel can be dismissed, and the app goes on to
                    // the player.
                    Assert.StartsWith("== MainView", telefone.Fazer("tap cancelarPainelButton"));
                }

                // A second start with the same folder shows the update as mandatory.
                using (var telefone = new Telefone(pasta))
                {
                    Assert.Contains("\"Temos uma atualização para o app. Por favor, atualize para continuar.\"", telefone.Tela);
                    telefone.Fazer("tap continuarPainelButton");
                    Assert.Contains("-- enviado: Intent { act=android.intent.action.VIEW dat=https://play.google.com/store/apps/details?id=com.estacaoaurora.app", telefone.Tela);
                    // Back from the store page leaves the app on the phone's home screen, without
                    // reaching the player.
                    Assert.StartsWith("== tela inicial do telefone", telefone.Fazer("back"));
                }

                using (var telefone = new Telefone(pasta))
                {
                    // On a third start, cancelling the mandatory panel closes the app.
                    Assert.StartsWith("== tela inicial do telefone", telefone.Fazer("tap cancelarPainelButton"));
                }
            }
            finally
            {
                servidor.Estacao.VersaoAtual = versao;
            }
        }

        [Fact]
        public void SemServidorOPainelFechaOApp()
        {
            Servidor.Iniciar();
            // The API address is not the test server's, so the start fails and only the error
            // panel is shown on InitView.
            using (var telefone = new Telefone(ajustes: new Dictionary<string, string> { { "RADIO_API_URL", "http://127.0.0.1:9/" } }))
            {
                Assert.StartsWith("== InitView", telefone.Tela);
                Assert.Contains("\"Houve um erro interno e o aplicativo precisará ser reiniciado.\"", telefone.Tela);
                Assert.StartsWith("== tela inicial do telefone", telefone.Fazer("tap cancelarPainelButton"));
            }
        }

        /// <summary>
        /// The invite comes 12 days after the last one: "sim" opens the store page, "depois"
        /// goes on to the player.
        /// </summary>
        [Fact]
        public void ConviteParaAvaliarACada12Dias()
        {
            string pasta;
            // The first start only creates the folder and its settings, which the next starts
            // reuse.
            using (var telefone = new Telefone())
                pasta = telefone.Pasta;

            // 11 days since the last invite is not enough, so the app goes straight to the player.
            Guardar(pasta, "APP-START-COUNTER", DateTime.Now.Date.AddDays(-11));
            using (var telefone = new Telefone(pasta))
                Assert.StartsWith("== MainView", telefone.Tela);

            // At 12 days the invite shows, and continuing opens the store page.
            Guardar(pasta, "APP-START-COUNTER", DateTime.Now.Date.AddDays(-12));
            using (var telefone = new Telefone(pasta))
            {
                Assert.Contains("\"Ta curtindo? Deixe sua opinião sobre essa versão do app.\"", telefone.Tela);
                telefone.Fazer("tap continuarPainelButton");
                Assert.Contains("-- enviado: Intent { act=android.intent.action.VIEW dat=https://play.google.com/store/apps/details?id=com.estacaoaurora.app", telefone.Tela);
            }

            // At 13 days the invite shows again, and cancelling ("depois") goes on to MainView.
            Guardar(pasta, "APP-START-COUNTER", DateTime.Now.Date.AddDays(-13));
            using (var telefone = new Telefone(pasta))
                Assert.StartsWith("== MainView", telefone.Fazer("tap cancelarPainelButton"));
        }

        /// <summary>
        /// A date the app keeps in its settings, written as the app writes it.
        /// </summary>
        internal static void Guardar(string pasta, string chave, DateTime data)
        {
            // settings.json holds a single JSON object whose values are all strings.
            var arquivo = Path.Combine(pasta, "settings.json");
            var valores = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(arquivo));
            // The date is formatted in en-US and then serialized, so the stored value is itself
            // quoted JSON text inside the string.
            valores[chave] = JsonSerializer.Serialize(data.ToString(new CultureInfo("en-US")));
            // The whole dictionary is written back, so every other key is kept as read.
            File.WriteAllText(arquivo, JsonSerializer.Serialize(valores));
        }
    }
}
