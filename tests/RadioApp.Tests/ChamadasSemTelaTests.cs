/*
 * Runs app code that no screen reaches, the way its callers would. The first test gives the
 * profile view model a notification payload and checks the LandingViewModel it opens, then shows
 * that RestoreOnly takes the listener from the session. The Navegacao dispatcher, registered with
 * Mvx, records each view model the code asks to show so the test can read it. The second test
 * gives the local notification service a device with a fresh data folder, then checks
 * Sistema.Notificacoes after each create and remove.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Sistema;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using Radio.App.Droid.Plugins.Notification;
using Radio.App.Model;
using Radio.App.ViewModels;
using Xunit;

namespace Radio.App.Tests
{
    /// <summary>
    /// Calls of the app that no screen makes, run as their callers would.
    /// </summary>
    public class ChamadasSemTelaTests
    {
        /// <summary>
        /// Opens each requested view model as the platform does (Init with the values, Start).
        /// </summary>
        private sealed class Navegacao : IMvxViewDispatcher
        {
            /// <summary>
            /// View models in the order they were shown; Close takes one out and reports whether it
            /// was there.
            /// </summary>
            public List<MvxViewModel> Abertas { get; } = new List<MvxViewModel>();

            public bool ShowViewModel(MvxViewModelRequest request)
            {
                Abertas.Add(MvxViewModelLoader.LoadViewModel(request));
                return true;
            }

            public bool Close(MvxViewModel viewModel)
            {
                return Abertas.Remove(viewModel);
            }

            public bool RequestMainThreadAction(Action action)
            {
                // The action runs at once on the calling thread, so work sent to the main thread
                // is done before the test reads the result.
                action();
                return true;
            }
        }

        [Fact]
        public async Task VerNotificacaoAbreACampanhaERestoreOnlyReleOOuvinte()
        {
            var servidor = Servidor.Iniciar();
            await Conta.AbrirSessaoAsync();
            var navegacao = new Navegacao();
            // Any ShowViewModel the profile triggers from here on is recorded in
            // navegacao.Abertas.
            Mvx.RegisterSingleton<IMvxViewDispatcher>(navegacao);

            var perfil = new PerfilViewModel();
            // The payload is three fields joined by '|': campaign id, title and target URL. The
            // next assert checks that each one reaches the landing model unchanged.
            Assert.True(perfil.VerNotificacao("verao|Verão Aurora|" + servidor.UrlBase + "campanhas/verao"));
            var landing = Assert.IsType<LandingViewModel>(navegacao.Abertas.Single());
            Assert.Equal(("verao", "Verão Aurora", servidor.UrlBase + "campanhas/verao"), (landing.IdCampanha, landing.Titulo, landing.UrlDestino));

            // The listener is set after the profile was built, which shows that RestoreOnly reads
            // Sessao.Ouvinte as it is when RestoreOnly is called.
            Sessao.Ouvinte = new Ouvinte { Nome = "Ouvinte Restaurado" };
            perfil.RestoreOnly();
            Assert.Equal("Ouvinte Restaurado", perfil.Ouvinte.Nome);
        }

        [Fact]
        public void NotificacaoLocalApareceNaHoraMarcadaESomePelaChave()
        {
            // A new GUID names the data folder, so each run stores its notifications under a
            // folder of its own.
            Sistema.Ligar(new Aparelho { PastaDados = Path.Combine(Path.GetTempPath(), "radioapp-" + Guid.NewGuid().ToString("N")) },
                typeof(Radio.App.Droid.Setup).Assembly);
            var servico = new LocalNotificationService();
            var quando = new DateTime(2026, 12, 24, 20, 0, 0);

            servico.Criar("natal", quando, "Especial de Natal", "A programação de Natal começa agora.");
            servico.Criar("ano-novo", quando.AddDays(7), "Virada", "Contagem regressiva na Aurora.");
            var natal = Sistema.Notificacoes.Values.First(n => n.Titulo == "Especial de Natal");
            // new DateTimeOffset reads this unspecified-kind time as local time, so Quando must
            // hold the Unix milliseconds of 20:00 local time on that day.
            Assert.Equal(("A programação de Natal começa agora.", new DateTimeOffset(quando).ToUnixTimeMilliseconds()), (natal.Texto, natal.Quando));

            servico.Remover("natal");
            // Only the other entry is left, so Remover drops the entry with that key and nothing
            // else.
            Assert.Equal(new[] { "Virada" }, Sistema.Notificacoes.Values.Select(n => n.Titulo));
        }
    }
}
