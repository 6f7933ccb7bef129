// Replacement for MvvmCross's Android platform (MvvmCross is not served by any registry here):
// the setup that builds the app once, the activity that loads its view model, the presenter that
// opens the activity of a view model by name (XViewModel -> XView) and finishes it on Close, and
// the location watcher over the device's location.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Platform;
using MvvmCross.Platform;

namespace MvvmCross.Droid.Platform
{
    public abstract class MvxAndroidSetup
    {
        protected MvxAndroidSetup(Context applicationContext)
        {
            ApplicationContext = applicationContext;
        }

        protected Context ApplicationContext { get; private set; }

        public MvxApplication App { get; private set; }

        protected abstract MvxApplication CreateApp();

        protected virtual void InitializeLastChance()
        {
        }

        public void Initialize()
        {
            Mvx.RegisterSingleton<IMvxViewDispatcher>(new MvxAndroidViewDispatcher(this));
            App = CreateApp();
            App.Initialize();
            InitializeLastChance();
        }
    }

    /// <summary>
    /// Finds the app's class named Setup and runs it once, whichever part of the app starts
    /// first (an activity or a service).
    /// </summary>
    public sealed class MvxAndroidSetupSingleton
    {
        private static MvxAndroidSetupSingleton _instancia;
        private bool _inicializado;

        private MvxAndroidSetupSingleton(MvxAndroidSetup setup)
        {
            Setup = setup;
        }

        internal MvxAndroidSetup Setup { get; private set; }

        public static MvxAndroidSetupSingleton EnsureSingletonAvailable(Context applicationContext)
        {
            if (_instancia == null)
            {
                var tipo = Android.Sistema.Sistema.Aplicativo.GetTypes()
                    .First(t => t.Name == "Setup" && typeof(MvxAndroidSetup).IsAssignableFrom(t));
                _instancia = new MvxAndroidSetupSingleton((MvxAndroidSetup)Activator.CreateInstance(tipo, applicationContext));
            }
            return _instancia;
        }

        public void EnsureInitialized()
        {
            if (_inicializado)
                return;
            _inicializado = true;
            Setup.Initialize();
        }
    }

    /// <summary>
    /// Opens the view of a requested view model: the activity of the app named like the view
    /// model without "Model", started with the request's key in its intent.
    /// </summary>
    internal sealed class MvxAndroidViewDispatcher : IMvxViewDispatcher
    {
        private readonly MvxAndroidSetup _setup;

        public MvxAndroidViewDispatcher(MvxAndroidSetup setup)
        {
            _setup = setup;
        }

        public static Dictionary<string, MvxViewModelRequest> Pedidos { get; } = new Dictionary<string, MvxViewModelRequest>();

        public bool ShowViewModel(MvxViewModelRequest request)
        {
            var nome = request.ViewModelType.Name.Substring(0, request.ViewModelType.Name.Length - "Model".Length);
            var tipoView = _setup.GetType().Assembly.GetTypes()
                .FirstOrDefault(t => t.Name == nome && typeof(Views.MvxActivity).IsAssignableFrom(t));
            if (tipoView == null)
            {
                Mvx.Error("No view for {0}", request.ViewModelType.Name);
                return false;
            }

            var chave = Guid.NewGuid().ToString("N");
            Pedidos[chave] = request;
            var intent = new Intent(Application.Context, tipoView);
            intent.PutExtra(Views.MvxActivity.ExtraRequest, chave);
            intent.AddFlags(ActivityFlags.NewTask);
            return RequestMainThreadAction(() => Application.Context.StartActivity(intent));
        }

        public bool Close(MvxViewModel viewModel)
        {
            return RequestMainThreadAction(() => Views.MvxActivity.Abertas.FirstOrDefault(a => a.ViewModel == viewModel)?.Finish());
        }

        public bool RequestMainThreadAction(Action action)
        {
            var laco = Android.Sistema.Sistema.Laco;
            if (laco.NaThread)
                action();
            else
                laco.Postar(action);
            return true;
        }

        /// <summary>
        /// An activity started without a request (the launcher) gets the view model named like
        /// it, with no Init values.
        /// </summary>
        public MvxViewModelRequest PedidoDaView(Type tipoView)
        {
            var nome = tipoView.Name + "Model";
            var tipo = _setup.App.GetType().Assembly.GetTypes().First(t => t.Name == nome && typeof(MvxViewModel).IsAssignableFrom(t));
            return new MvxViewModelRequest(tipo, new Dictionary<string, object>());
        }
    }
}

namespace MvvmCross.Droid.Views
{
    /// <summary>
    /// Loads its view model in OnCreate (Init with the request's values, then Start) and binds
    /// the layout given to SetContentView to it.
    /// </summary>
    public abstract class MvxActivity : Activity
    {
        public const string ExtraRequest = "MvxLaunchData";

        private Binding.Droid.MvxBinder _vinculos;

        internal static List<MvxActivity> Abertas { get; } = new List<MvxActivity>();

        public MvxViewModel ViewModel { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();
            Abertas.Add(this);

            if (ViewModel == null)
            {
                var chave = Intent?.GetStringExtra(ExtraRequest);
                var dispatcher = (MvxAndroidViewDispatcher)Mvx.Resolve<IMvxViewDispatcher>();
                var pedido = chave != null && MvxAndroidViewDispatcher.Pedidos.Remove(chave, out var encontrado)
                    ? encontrado
                    : dispatcher.PedidoDaView(GetType());
                ViewModel = MvxViewModelLoader.LoadViewModel(pedido);
            }
        }

        public override void SetContentView(int layoutResID)
        {
            base.SetContentView(layoutResID);
            _vinculos = new Binding.Droid.MvxBinder(Android.Views.LayoutInflater.CarregarLayout(this, layoutResID), Conteudo, ViewModel);
        }

        protected override void OnDestroy()
        {
            _vinculos?.Desfazer();
            Abertas.Remove(this);
            base.OnDestroy();
        }
    }
}

namespace MvvmCross.Plugins.Location.Droid
{
    /// <summary>
    /// Gives the device's last known location at once; an error when the location service is
    /// off or has no fix.
    /// </summary>
    public class MvxAndroidLocationWatcher : IMvxLocationWatcher
    {
        public bool Started { get; private set; }

        public void Start(MvxLocationOptions options, Action<MvxGeoLocation> success, Action<MvxLocationError> error)
        {
            Started = true;
            var gerente = (LocationManager)Application.Context.GetSystemService(Context.LocationService);
            if (!gerente.IsProviderEnabled(LocationManager.GpsProvider))
            {
                error(new MvxLocationError(MvxLocationErrorCode.ServiceUnavailable));
                return;
            }

            var local = gerente.GetLastKnownLocation(LocationManager.GpsProvider);
            if (local == null)
                error(new MvxLocationError(MvxLocationErrorCode.PositionUnavailable));
            else
                success(new MvxGeoLocation { Coordinates = new MvxCoordinates { Latitude = local.Latitude, Longitude = local.Longitude } });
        }

        public void Stop()
        {
            Started = false;
        }
    }
}
