using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Radio.App.Tests
{
    /// <summary>
    /// The app on the phone (stubs/Device), in a process of its own as on a real phone, pointed at
    /// the test run's API server; commands are typed as a user types them and each answers the
    /// screen after it. A phone made with the data folder of another is the app's next start.
    /// </summary>
    public sealed class Telefone : IDisposable
    {
        private readonly Process _processo;

        public Telefone(string pasta = null, IDictionary<string, string> ajustes = null)
        {
            // The phone inherits the server's URLs that Servidor sets in this process.
            Servidor.Iniciar();
            Pasta = pasta ?? Path.Combine(Path.GetTempPath(), "radioapp-telefone-" + Guid.NewGuid().ToString("N"));

            var inicio = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Device.dll") + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                StandardOutputEncoding = Encoding.UTF8,
            };
            inicio.Environment["RADIO_DEVICE_DATA"] = Pasta;
            foreach (var ajuste in ajustes ?? new Dictionary<string, string>())
                inicio.Environment[ajuste.Key] = ajuste.Value;

            _processo = Process.Start(inicio);
            Tela = Ler();
        }

        public string Pasta { get; private set; }

        public string Tela { get; private set; }

        public string Fazer(params string[] comandos)
        {
            foreach (var comando in comandos)
            {
                _processo.StandardInput.WriteLine(comando);
                Tela = Ler();
            }
            return Tela;
        }

        /// <summary>
        /// Looks at the screen again, as a user waits for something to appear, until it holds
        /// every text or a minute has gone by; answers the last screen.
        /// </summary>
        public string EsperarAte(params string[] textos)
        {
            var espera = Stopwatch.StartNew();
            while (!textos.All(Tela.Contains) && espera.Elapsed < TimeSpan.FromMinutes(1))
                Fazer("wait 0.2");
            return Tela;
        }

        /// <summary>
        /// A screen ends where the phone asks for the next command.
        /// </summary>
        private string Ler()
        {
            var tela = new StringBuilder();
            var buffer = new char[4096];
            while (!(tela.Length >= 2 && tela[tela.Length - 2] == '>' && tela[tela.Length - 1] == ' ' && (tela.Length == 2 || tela[tela.Length - 3] == '\n')))
            {
                var leitura = _processo.StandardOutput.ReadAsync(buffer, 0, buffer.Length);
                if (!leitura.Wait(TimeSpan.FromSeconds(60)) || leitura.Result == 0)
                    throw new InvalidOperationException("o telefone parou de responder: " + tela);
                tela.Append(buffer, 0, leitura.Result);
            }
            return tela.ToString(0, tela.Length - 2);
        }

        public void Dispose()
        {
            try
            {
                _processo.StandardInput.WriteLine("quit");
                if (!_processo.WaitForExit(5000))
                    _processo.Kill();
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
