/*
 * Configures the MvvmCross application. The constructor copies the launch arguments, credentials
 * and version numbers into static state. Initialize later registers the service singletons and the
 * settings store that view models and Sessao resolve, then names the first screen.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Radio.App.Services;
using Radio.App.ViewModels;

namespace Radio.App
{
    public sealed class AppInitializer : MvxApplication
    {
        public static string Args{ get; set; }

        public AppInitializer (string args, string appId, string secret, ushort major, ushort minor, ushort build, ushort revision)
        {
            Args = args;
            Sessao.Secret = secret;
            Sessao.AppId = appId;
            Sessao.AppMajor = major;
            Sessao.AppMinor = minor;
            Sessao.AppBuild = build;
            Sessao.AppRevision = revision;
        }
        public override void Initialize ()
        {
            // The factory overloads build each service only when it is first resolved, and every
            // later Resolve returns that same instance.
            Mvx.RegisterSingleton<IAoVivoService> (() => new AoVivoService ());
            Mvx.RegisterSingleton<IAppService> (() => new AppService ());
            Mvx.RegisterSingleton<IMusicaService> (() => new MusicaService ());
            Mvx.RegisterSingleton<IOuvinteService> (() => new OuvinteService ());
            Mvx.RegisterSingleton<ICampanhaService> (() => new CampanhaService ());
            Mvx.RegisterSingleton<ICepService> (() => new CepService ());

            // Registered as an existing instance, and Sessao resolves it lazily, so any Sessao
            // property that is read before Initialize runs cannot resolve it.
            Mvx.RegisterSingleton<Acr.Settings.ISettings>(Acr.Settings.Settings.Local);
   
            RegisterAppStart<InitViewModel> ();
        }


	}
}
