// The phone as a console program: it starts the app and prints its screen, then takes one
// command a line (see Telefone.Comandos) until quit or the end of the input. Its facts come from
// settings: RADIO_DEVICE_DATA (the app's data folder), RADIO_DEVICE_ID, RADIO_DEVICE_LOCATION
// ("lat,lng" or "off"), RADIO_DEVICE_PACKAGES (the installed apps, comma separated) and
// RADIO_DEVICE_NETWORK ("off" for no network).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Android.Sistema;

namespace Dispositivo
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;

            var aparelho = new Aparelho
            {
                PastaDados = Path.GetFullPath(Ajuste("RADIO_DEVICE_DATA") ?? "dados-aparelho"),
                Conectado = Ajuste("RADIO_DEVICE_NETWORK") != "off",
            };
            aparelho.Id = Ajuste("RADIO_DEVICE_ID") ?? aparelho.Id;
            var localizacao = Ajuste("RADIO_DEVICE_LOCATION");
            if (localizacao != null)
                aparelho.Localizacao = localizacao == "off" ? null : localizacao.Split(',').Select(c => double.Parse(c, CultureInfo.InvariantCulture)).ToArray();
            var pacotes = Ajuste("RADIO_DEVICE_PACKAGES");
            if (pacotes != null)
                aparelho.Pacotes = pacotes.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

            var telefone = new Telefone(aparelho);
            Console.Write(telefone.Executar("open") + "> ");

            string linha;
            while ((linha = Console.ReadLine()) != null && linha.Trim() != "quit")
                Console.Write(telefone.Executar(linha) + "> ");
        }

        private static string Ajuste(string nome)
        {
            var valor = Environment.GetEnvironmentVariable(nome);
            return string.IsNullOrEmpty(valor) ? null : valor;
        }
    }
}
