/*
 * Starts the app's core once in the test process, with a temporary data folder and with fixed
 * device, network and analytics services in the container, then runs AppInitializer against the
 * test server. Parallel test runs are turned off for the whole assembly, because these tests share
 * static state such as the container, the server, Rede.Conectada and the started flag. Iniciar
 * must run before any view model is built; the test classes call it from their constructors or
 * through their helpers.
 */
using System;
using System.IO;
using MvvmCross.Platform;
using Radio.App;
using Radio.App.Plugins.Analytics;
using Radio.App.Plugins.Device;
using Radio.App.Plugins.Network;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Radio.App.Tests
{
    /// <summary>
    /// The core as the app starts it (AppInitializer), in this test process, with the platform's
    /// services it resolves held by plain test doubles, talking to the radio API replacement
    /// (Servidor).
    /// </summary>
    public static class Nucleo
    {
        /// <summary>
        /// The station's secret, as the app's Setup passes it.
        /// </summary>
        public const string Segredo = "8d1e6c2a4b7f4e0c9a3d5f1b2c7e9a04";

        /// <summary>
        /// Set before any start step runs, so later calls return at once even if a step throws.
        /// </summary>
        private static bool _iniciado;

        public static void Iniciar()
        {
            if (_iniciado)
                return;
            _iniciado = true;

            Servidor.Iniciar();
            // Each process gets its own data folder under the temp path, named with a new Guid,
            // and XDG_DATA_HOME points the app's stored data there.
            var pasta = Path.Combine(Path.GetTempPath(), "radioapp-nucleo-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", pasta);

            // The services are registered before Initialize, so the core resolves these test
            // versions.
            Mvx.RegisterSingleton<IDeviceInfoService>(new Aparelho());
            Mvx.RegisterSingleton<INetworkService>(new Rede());
            Mvx.RegisterSingleton<IAnalyticsService>(new Analytics());
            new AppInitializer(null, "radio.app.testes", Segredo, 1, 0, 0, 0).Initialize();
        }

        public class Aparelho : IDeviceInfoService
        {
            public string DeviceId => "aparelho-de-teste";

            public string OSPlatform => "Android";
        }

        public class Rede : INetworkService
        {
            /// <summary>
            /// Static, so a single value is shared by every Rede; a test can set it to false to
            /// make the app see no internet.
            /// </summary>
            public static bool Conectada = true;

            public bool HasInternetAccess() => Conectada;
        }

        /// <summary>
        /// Every call is accepted and ignored.
        /// </summary>
        public class Analytics : IAnalyticsService
        {
            public void SendTrace(string text, TraceLevel level) { }
            public void SendEvent(string category, string action, string label, int value = 0) { }
            public void SendException(string method, System.Exception ex, bool isFatal = false, params string[] tags) { }
            public void SendSocial(string network, string action, string target) { }
            public void SendTiming(TimeSpan time, string category, string variable, string label) { }
            public void SendView(string screenName) { }
            public void SetCustomDimension(int index, string value) { }
            public void SetCustomMetric(int index, int value) { }
            public void SetEndSession(bool value) { }
            public void SetStartSession(bool value) { }
        }
    }
}
