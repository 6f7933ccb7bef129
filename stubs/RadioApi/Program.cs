// Replacement for the radio station's web API (no registry serves it): starts ServidorRadio on
// 127.0.0.1 with the port of args[0] (5080 when absent) and the data folder beside the program.
using System;
using System.IO;

namespace RadioApi
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var porta = args.Length > 0 ? int.Parse(args[0]) : 5080;
            var servidor = new ServidorRadio(Path.Combine(AppContext.BaseDirectory, "data"), porta);
            servidor.Iniciar();
            Console.WriteLine("RadioApi: " + servidor.UrlBase);
            servidor.AguardarParada();
        }
    }
}
