// Stand-in for Android's application model (Mono.Android is not served by any registry here):
// contexts, activities, services, intents, receivers, pending intents, notifications, packages and
// resources, all handed to the OS stand-in (Android.Sistema) that runs them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Xml;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Media;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Sistema;
using Android.Locations;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AudioService = "audio";
        public const string ConnectivityService = "connectivity";
        public const string WifiService = "wifi";
        public const string LocationService = "location";

        public virtual Context ApplicationContext
        {
            get { return Sistema.Sistema.Application; }
        }

        public string PackageName
        {
            get { return Sistema.Sistema.Pacote; }
        }

        public Resources Resources
        {
            get { return new Resources(); }
        }

        public PackageManager PackageManager
        {
            get { return new PackageManager(); }
        }

        public ContentResolver ContentResolver
        {
            get { return new ContentResolver(); }
        }

        public virtual void StartActivity(Intent intent)
        {
            Sistema.Sistema.StartActivity(intent);
        }

        public ComponentName StartService(Intent service)
        {
            return Sistema.Sistema.StartService(service);
        }

        /// <summary>
        /// The flags argument is ignored here, while Android creates a service on bind only when
        /// AutoCreate is given.
        /// </summary>
        public bool BindService(Intent service, IServiceConnection conn, Bind flags)
        {
            return Sistema.Sistema.BindService(service, conn);
        }

        public void UnbindService(IServiceConnection conn)
        {
            Sistema.Sistema.UnbindService(conn);
        }

        public void SendBroadcast(Intent intent)
        {
            Sistema.Sistema.SendBroadcast(intent);
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case AudioService: return new AudioManager();
                case ConnectivityService: return new ConnectivityManager();
                case WifiService: return new WifiManager();
                case LocationService: return new LocationManager();
                default: return null;
            }
        }

        /// <summary>
        /// Each call makes a new Preferencias that reads the file again, while Android hands back
        /// one shared instance per name. An instance made earlier does not see strings that another
        /// instance applies later.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return new Preferencias(Sistema.Sistema.Arquivo("shared_prefs_" + name + ".json"));
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
    }

    [Flags]
    public enum Bind
    {
        AutoCreate = 1
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    public class ActivityNotFoundException : System.Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; private set; }

        public string ClassName { get; private set; }
    }

    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, IBinder service);

        void OnServiceDisconnected(ComponentName name);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        void Apply();
    }

    /// <summary>
    /// Shared preferences kept as JSON in the data folder.
    /// </summary>
    internal sealed class Preferencias : ISharedPreferences, ISharedPreferencesEditor
    {
        private readonly string _arquivo;
        private readonly Dictionary<string, string> _valores;

        public Preferencias(string arquivo)
        {
            _arquivo = arquivo;
            _valores = File.Exists(arquivo)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(arquivo))
                : new Dictionary<string, string>();
        }

        public string GetString(string key, string defValue)
        {
            return _valores.TryGetValue(key, out var valor) ? valor : defValue;
        }

        /// <summary>
        /// Edit returns the same object, so PutString changes what GetString returns at once,
        /// before Apply. On Android an editor's changes show only after apply or commit.
        /// </summary>
        public ISharedPreferencesEditor Edit()
        {
            return this;
        }

        public ISharedPreferencesEditor PutString(string key, string value)
        {
            _valores[key] = value;
            return this;
        }

        /// <summary>
        /// The file is written before Apply returns, unlike Android, which applies in memory and
        /// writes to disk in the background.
        /// </summary>
        public void Apply()
        {
            File.WriteAllText(_arquivo, JsonSerializer.Serialize(_valores));
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionMediaButton = "android.intent.action.MEDIA_BUTTON";
        public const string CategoryHome = "android.intent.category.HOME";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraKeyEvent = "android.intent.extra.KEY_EVENT";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Componente = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; private set; }

        public string Package { get; private set; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>
        /// The app's class an explicit intent names.
        /// </summary>
        public Type Componente { get; set; }

        public List<string> Categorias { get; } = new List<string>();

        public Bundle Extras { get; private set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        /// <summary>
        /// Data is kept here, while Android's setType clears any data set before it.
        /// </summary>
        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent SetClass(Context packageContext, Java.Lang.Class cls)
        {
            Componente = cls.Tipo;
            return this;
        }

        public Intent AddCategory(string category)
        {
            Categorias.Add(category);
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            return Colocar(name, value);
        }

        public Intent PutExtra(string name, float value)
        {
            return Colocar(name, value);
        }

        public Intent PutExtra(string name, Java.Lang.Object value)
        {
            return Colocar(name, value);
        }

        private Intent Colocar(string name, object value)
        {
            Extras = Extras ?? new Bundle();
            Extras.Valores[name] = value;
            return this;
        }

        public object ObterExtra(string name)
        {
            return Extras != null && Extras.Valores.TryGetValue(name, out var valor) ? valor : null;
        }

        public string GetStringExtra(string name)
        {
            return ObterExtra(name) as string;
        }

        public float GetFloatExtra(string name, float defaultValue)
        {
            return ObterExtra(name) is float valor ? valor : defaultValue;
        }

        public Java.Lang.Object GetParcelableExtra(string name)
        {
            return ObterExtra(name) as Java.Lang.Object;
        }

        /// <summary>
        /// Android prints only "(has extras)". Here each extra is printed under the last
        /// dot-separated part of its key in lower case, so ExtraSubject set to Hi gives
        /// subject="Hi".
        /// </summary>
        public override string ToString()
        {
            var partes = new List<string>();
            if (Action != null) partes.Add("act=" + Action);
            if (Data != null) partes.Add("dat=" + Data);
            if (Type != null) partes.Add("typ=" + Type);
            if (Package != null) partes.Add("pkg=" + Package);
            if (Extras != null)
                partes.AddRange(Extras.Valores.Select(v => v.Key.Substring(v.Key.LastIndexOf('.') + 1).ToLowerInvariant() + "=\"" + v.Value + "\""));
            return "Intent { " + string.Join(" ", partes) + " }";
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        MatchDefaultOnly = 0x10000
    }

    public class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : System.Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }

        /// <summary>
        /// The installed apps that take the intent.
        /// </summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            // The flags are ignored, and each ResolveInfo carries only the package name.
            return Sistema.Sistema.PacotesQueTratam(intent)
                .Select(p => new ResolveInfo { ActivityInfo = new ActivityInfo { PackageName = p } })
                .ToList();
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Only the app's own package gets a VersionName. Other installed packages get the
            // package name itself as their label, except com.android.vending. An unknown name
            // throws, as on Android.
            if (packageName == Sistema.Sistema.Pacote)
                return new PackageInfo { PackageName = packageName, VersionName = Sistema.Sistema.Versao, ApplicationInfo = new ApplicationInfo { Rotulo = packageName } };
            if (!Sistema.Sistema.Aparelho.Pacotes.Contains(packageName))
                throw new NameNotFoundException(packageName);

            var rotulo = packageName == "com.android.vending" ? "Google Play Store" : packageName;
            return new PackageInfo { PackageName = packageName, ApplicationInfo = new ApplicationInfo { Rotulo = rotulo } };
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public string VersionName { get; set; }

        public ApplicationInfo ApplicationInfo { get; set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        internal string Rotulo { get; set; }

        public string LoadLabel(PackageManager pm)
        {
            return Rotulo;
        }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; set; }
    }

    public class ActivityInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The app's resources: ids from its Resource class, layouts and the manifest embedded in its
    /// assembly, strings from values/strings.xml.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        public DisplayMetrics DisplayMetrics
        {
            get
            {
                var aparelho = Sistema.Sistema.Aparelho;
                return new DisplayMetrics { WidthPixels = aparelho.LarguraTela, HeightPixels = aparelho.AlturaTela, Density = aparelho.Densidade };
            }
        }

        public XmlReader GetLayout(int id)
        {
            var nome = "layout/" + GetResourceEntryName(id) + ".axml";
            return XmlReader.Create(Sistema.Sistema.Aplicativo.GetManifestResourceStream(nome)
                ?? throw new NotFoundException(nome));
        }

        public string GetString(int id)
        {
            var nome = GetResourceEntryName(id);
            // A name missing from strings.xml makes First throw InvalidOperationException, not
            // NotFoundException as on Android.
            using (var arquivo = Sistema.Sistema.Aplicativo.GetManifestResourceStream("values/strings.xml"))
                return System.Xml.Linq.XDocument.Load(arquivo).Root.Elements("string").First(s => (string)s.Attribute("name") == nome).Value;
        }

        public string GetResourceEntryName(int resid)
        {
            return Sistema.Sistema.NomeDoRecurso(resid) ?? throw new NotFoundException("0x" + resid.ToString("x"));
        }

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // defPackage is ignored; only the type and the name are looked up.
            return Sistema.Sistema.IdDoRecurso(defType, name);
        }

        public class NotFoundException : System.Exception
        {
            public NotFoundException(string name) : base("Resource not found: " + name)
            {
            }
        }
    }
}

namespace Android.App
{
    public class Application : Context
    {
        public static Context Context
        {
            get { return Sistema.Sistema.Application; }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public bool NoHistory { get; set; }

        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; } = Android.Content.PM.ScreenOrientation.Unspecified;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; private set; }
    }

    public class Activity : Context
    {
        private enum Estado
        {
            Nova,
            Retomada,
            Pausada,
            Parada,
            Destruida
        }

        private Estado _estado;

        public Intent Intent { get; set; }

        /// <summary>
        /// The view tree set by SetContentView; the device prints it.
        /// </summary>
        public View Conteudo { get; private set; }

        public Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; }

        internal bool SemHistorico { get; private set; }

        public LayoutInflater LayoutInflater
        {
            get { return new LayoutInflater(this); }
        }

        public IWindowManager WindowManager
        {
            get { return new WindowManager(); }
        }

        internal void Anexar(Application aplicacao, Intent intent)
        {
            Intent = intent;
            var atributo = GetType().GetCustomAttribute<ActivityAttribute>();
            RequestedOrientation = atributo?.ScreenOrientation ?? Android.Content.PM.ScreenOrientation.Unspecified;
            SemHistorico = atributo?.NoHistory ?? false;
        }

        public virtual void SetContentView(int layoutResID)
        {
            SetContentView(LayoutInflater.Inflate(layoutResID, null));
        }

        public virtual void SetContentView(View view)
        {
            Conteudo = view;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return Conteudo?.FindViewById(id) as T;
        }

        public void Finish()
        {
            Sistema.Sistema.Finish(this);
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        internal void Retomar()
        {
            if (_estado == Estado.Nova)
            {
                // OnCreate always gets null here, so a saved state is never handed back, as
                // Android does when it recreates an activity.
                OnCreate(null);
                OnStart();
            }
            else if (_estado == Estado.Parada)
            {
                OnRestart();
                OnStart();
            }

            if (_estado != Estado.Retomada && _estado != Estado.Destruida)
            {
                _estado = Estado.Retomada;
                OnResume();
            }
        }

        internal void Pausar()
        {
            if (_estado == Estado.Retomada)
            {
                _estado = Estado.Pausada;
                OnPause();
            }
        }

        internal void Parar()
        {
            Pausar();
            if (_estado == Estado.Pausada)
            {
                _estado = Estado.Parada;
                OnStop();
            }
        }

        internal void Destruir()
        {
            Parar();
            if (_estado != Estado.Destruida)
            {
                _estado = Estado.Destruida;
                OnDestroy();
            }
        }
    }

    public enum StartCommandResult
    {
        Sticky = 1
    }

    [Flags]
    public enum StartCommandFlags
    {
        None = 0
    }

    public abstract class Service : Context
    {
        private string _notificacaoPrimeiroPlano;

        internal bool Iniciado { get; set; }

        internal IBinder Binder { get; set; }

        internal List<IServiceConnection> Conexoes { get; } = new List<IServiceConnection>();

        public virtual void OnCreate()
        {
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual bool OnUnbind(Intent intent)
        {
            return false;
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public virtual void OnDestroy()
        {
        }

        public void StartForeground(int id, Notification notification)
        {
            _notificacaoPrimeiroPlano = Notification.Chave(null, id);
            Sistema.Sistema.Notificacoes[_notificacaoPrimeiroPlano] = notification;
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification && _notificacaoPrimeiroPlano != null)
                Sistema.Sistema.Notificacoes.Remove(_notificacaoPrimeiroPlano);
            _notificacaoPrimeiroPlano = null;
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x08000000
    }

    /// <summary>
    /// An intent the system runs later for the app: Send starts the activity or the service, or
    /// sends the broadcast.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private readonly Action<Intent> _executar;

        private PendingIntent(Intent intent, Action<Intent> executar)
        {
            Intent = intent;
            _executar = executar;
        }

        public Intent Intent { get; private set; }

        /// <summary>
        /// requestCode and flags are ignored, and each call wraps the very intent object it is
        /// given. Later changes to that intent therefore show when Send runs, whereas Android keeps
        /// its own copy and matches pending intents by intent and request code.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent, Sistema.Sistema.StartActivity);
        }

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent, i => Sistema.Sistema.StartService(i));
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent, Sistema.Sistema.SendBroadcast);
        }

        public void Send()
        {
            _executar(Intent);
        }
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2
    }

    /// <summary>
    /// What a notification shows and what it runs; built by NotificationCompat.Builder.
    /// </summary>
    public class Notification : Java.Lang.Object
    {
        public string Titulo { get; set; }

        public string Texto { get; set; }

        public bool EmAndamento { get; set; }

        public bool CancelarAoTocar { get; set; }

        public long Quando { get; set; }

        public PendingIntent IntentConteudo { get; set; }

        public PendingIntent IntentExclusao { get; set; }

        public List<KeyValuePair<string, PendingIntent>> Acoes { get; } = new List<KeyValuePair<string, PendingIntent>>();

        public static string Chave(string tag, int id)
        {
            return (tag ?? string.Empty) + "#" + id;
        }
    }
}

namespace Android.OS
{
    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public class Bundle : Java.Lang.Object
    {
        internal Dictionary<string, object> Valores { get; } = new Dictionary<string, object>();

        public bool ContainsKey(string key)
        {
            return Valores.ContainsKey(key);
        }
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt
            {
                // Always reports M (23), whatever the device.
                get { return BuildVersionCodes.M; }
            }
        }
    }

    public static class SystemClock
    {
        public static long ElapsedRealtime()
        {
            return Environment.TickCount64;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                return name == AndroidId ? Sistema.Sistema.Aparelho.Id : null;
            }
        }
    }
}
