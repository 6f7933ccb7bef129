// Test helper: the radio API replacement (stubs/RadioApi) started once per test run in this
// process, on a free loopback port, with the app's settings pointed at it.
using System;
using System.IO;
using RadioApi;

namespace Radio.App.Tests
{
    public static class Servidor
    {
        private static readonly object _trava = new object();
        private static ServidorRadio _servidor;

        /// <summary>
        /// Starts the server on the first call and sets RADIO_API_URL, RADIO_GEOCODE_URL and
        /// RADIO_ITUNES_URL to it; call it before anything touches Api.Request, whose base URL is
        /// read once. Later calls return the same server.
        /// </summary>
        public static ServidorRadio Iniciar()
        {
            lock (_trava)
            {
                if (_servidor != null)
                    return _servidor;

                var servidor = new ServidorRadio(Path.Combine(AppContext.BaseDirectory, "data"));
                servidor.Iniciar();
                Environment.SetEnvironmentVariable("RADIO_API_URL", servidor.UrlBase);
                Environment.SetEnvironmentVariable("RADIO_GEOCODE_URL", servidor.UrlBase + "geocode/xml");
                Environment.SetEnvironmentVariable("RADIO_ITUNES_URL", servidor.UrlBase + "itunes/lookup");
                return _servidor = servidor;
            }
        }
    }
}
