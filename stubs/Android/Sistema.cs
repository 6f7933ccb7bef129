// Stand-in for the Android OS (Mono.Android is not served by any registry here): the main thread's
// loop, the app's package (from its manifest and its Activity/Service/BroadcastReceiver
// attributes), the activity stack with its lifecycle, started and bound services, broadcasts,
// notifications, intents handed to other apps and the phone's facts. It draws nothing: the device
// (stubs/Device) reads this state to print the screen and calls it for the user's input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Widget;

namespace Android.Sistema
{
    /// <summary>
    /// The phone's facts; the device fills them from its settings before the app starts.
    /// </summary>
    public class Aparelho
    {
        public string Id { get; set; } = "a1b2c3d4e5f60789";

        public string PastaDados { get; set; }

        /// <summary>
        /// Null when the phone's location service is off.
        /// </summary>
        public double[] Localizacao { get; set; } = { -23.5505, -46.6333 };

        public List<string> Pacotes { get; set; } = new List<string> { "com.android.vending", "com.android.chrome", "com.google.android.gm" };

        public bool Conectado { get; set; } = true;

        public int LarguraTela { get; set; } = 1080;

        public int AlturaTela { get; set; } = 1920;

        public float Densidade { get; set; } = 3f;
    }

    /// <summary>
    /// The main thread: one queue run by one thread, which is the SynchronizationContext of the
    /// app's code. It counts the async void methods in flight and the requests on the network so
    /// the device can wait until the app is idle.
    /// </summary>
    public sealed class LacoPrincipal : SynchronizationContext
    {
        private readonly BlockingCollection<Action> _fila = new BlockingCollection<Action>();
        private readonly Thread _thread;
        private int _pendentes;
        private int _operacoes;
        private long _ultimaAtividade = Stopwatch.GetTimestamp();

        public LacoPrincipal()
        {
            _thread = new Thread(Rodar) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public int RequisicoesEmVoo;

        public bool NaThread
        {
            get { return Thread.CurrentThread == _thread; }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Postar(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (NaThread)
                d(state);
            else
                Executar(() => d(state));
        }

        public override void OperationStarted()
        {
            Interlocked.Increment(ref _operacoes);
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref _operacoes);
            Interlocked.Exchange(ref _ultimaAtividade, Stopwatch.GetTimestamp());
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        public void Postar(Action acao)
        {
            Interlocked.Increment(ref _pendentes);
            _fila.Add(acao);
        }

        /// <summary>
        /// Runs the action on the main thread and waits for it; its exception comes back here.
        /// </summary>
        public void Executar(Action acao)
        {
            if (NaThread)
            {
                acao();
                return;
            }

            ExceptionDispatchInfo erro = null;
            using (var feito = new ManualResetEventSlim())
            {
                Postar(() =>
                {
                    try
                    {
                        acao();
                    }
                    catch (System.Exception e)
                    {
                        erro = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        feito.Set();
                    }
                });
                feito.Wait();
            }
            erro?.Throw();
        }

        /// <summary>
        /// Waits until nothing is queued, no async void method nor request is in flight, and this
        /// has held for the quiet time; at most maximoMs.
        /// </summary>
        public void EsperarOcioso(int quietoMs = 300, int maximoMs = 20000)
        {
            var limite = Stopwatch.StartNew();
            while (limite.ElapsedMilliseconds < maximoMs)
            {
                var quieto = Stopwatch.GetElapsedTime(Interlocked.Read(ref _ultimaAtividade)).TotalMilliseconds;
                if (Volatile.Read(ref _pendentes) == 0 && Volatile.Read(ref _operacoes) <= 0
                    && Volatile.Read(ref RequisicoesEmVoo) <= 0 && quieto >= quietoMs)
                    return;
                Thread.Sleep(10);
            }
        }

        public void MarcarAtividade()
        {
            Interlocked.Exchange(ref _ultimaAtividade, Stopwatch.GetTimestamp());
        }

        private void Rodar()
        {
            SetSynchronizationContext(this);
            foreach (var acao in _fila.GetConsumingEnumerable())
            {
                try
                {
                    acao();
                }
                catch (System.Exception e)
                {
                    Sistema.Erros.Add(e.ToString());
                }
                finally
                {
                    Interlocked.Exchange(ref _ultimaAtividade, Stopwatch.GetTimestamp());
                    Interlocked.Decrement(ref _pendentes);
                }
            }
        }
    }

    public static class Sistema
    {
        /// <summary>
        /// Which installed package takes which intent: the intent's action (last part) and, for
        /// VIEW and SENDTO, the URI's scheme.
        /// </summary>
        private static readonly Dictionary<string, string[]> _tratam = new Dictionary<string, string[]>
        {
            { "com.android.vending", new[] { "VIEW:market" } },
            { "com.android.chrome", new[] { "VIEW:http", "VIEW:https" } },
            { "com.google.android.gm", new[] { "SENDTO:mailto", "SEND" } },
            { "com.twitter.android", new[] { "SEND" } },
            { "com.google.android.apps.plus", new[] { "SEND" } },
            { "com.facebook.katana", new[] { "SEND" } },
        };

        private static int _inicioServico;

        public static Aparelho Aparelho { get; private set; }

        public static LacoPrincipal Laco { get; private set; }

        public static Assembly Aplicativo { get; private set; }

        public static string Pacote { get; private set; }

        public static string Versao { get; private set; }

        public static Application Application { get; private set; }

        public static readonly List<Activity> Pilha = new List<Activity>();

        public static readonly Dictionary<Type, Service> Servicos = new Dictionary<Type, Service>();

        public static readonly SortedDictionary<string, Notification> Notificacoes = new SortedDictionary<string, Notification>();

        /// <summary>
        /// Intents handed to other apps (mail, share, store page, browser), in order.
        /// </summary>
        public static readonly List<string> Enviados = new List<string>();

        /// <summary>
        /// What the app wrote to the log, in order.
        /// </summary>
        public static readonly List<string> Registro = new List<string>();

        /// <summary>
        /// Exceptions nothing in the app caught (a real phone would stop the app).
        /// </summary>
        public static readonly List<string> Erros = new List<string>();

        /// <summary>
        /// Null while the app is in front; else "home" or the other app in front.
        /// </summary>
        public static string EmFrente { get; set; }

        public static PopupMenu Popup { get; set; }

        public static AudioManager.IOnAudioFocusChangeListener DonoFocoAudio { get; set; }

        public static Activity Topo
        {
            get { return Pilha.LastOrDefault(); }
        }

        public static void Ligar(Aparelho aparelho, Assembly aplicativo)
        {
            Aparelho = aparelho;
            Aplicativo = aplicativo;
            Laco = new LacoPrincipal();

            using (var manifesto = aplicativo.GetManifestResourceStream("AndroidManifest.xml"))
            {
                var raiz = XDocument.Load(manifesto).Root;
                Pacote = (string)raiz.Attribute("package");
                Versao = (string)raiz.Attribute(XNamespace.Get("http://schemas.android.com/apk/res/android") + "versionName");
            }

            Application = new Application();
            EmFrente = "home";
        }

        public static IEnumerable<Type> TiposComAtributo<T>() where T : Attribute
        {
            return Aplicativo.GetTypes().Where(t => t.GetCustomAttribute<T>() != null);
        }

        /// <summary>
        /// The user taps the app's icon: the app comes to the front, or starts from its launcher
        /// activity when none is open.
        /// </summary>
        public static void AbrirAplicativo()
        {
            EmFrente = null;
            if (Topo != null)
            {
                Topo.Retomar();
                return;
            }

            var lancador = TiposComAtributo<ActivityAttribute>().First(t => t.GetCustomAttribute<ActivityAttribute>().MainLauncher);
            var intent = new Intent(Intent.ActionMain);
            intent.AddCategory(Intent.CategoryLauncher);
            intent.Componente = lancador;
            IniciarActivity(intent);
        }

        public static void StartActivity(Intent intent)
        {
            if (intent.Componente != null)
            {
                Laco.Postar(() => IniciarActivity(intent));
                return;
            }

            if (intent.Action == Intent.ActionMain && intent.Categorias.Contains(Intent.CategoryHome))
            {
                Laco.Postar(() => MostrarOutroApp("home"));
                return;
            }

            if (PacotesQueTratam(intent).Count == 0)
                throw new ActivityNotFoundException("No Activity found to handle " + intent);

            Enviados.Add(intent.ToString());
            Laco.Postar(() => MostrarOutroApp(intent.ToString()));
        }

        public static List<string> PacotesQueTratam(Intent intent)
        {
            var chave = intent.Action?.Substring(intent.Action.LastIndexOf('.') + 1) ?? string.Empty;
            if (intent.Data != null && (chave == "VIEW" || chave == "SENDTO"))
                chave += ":" + intent.Data.Scheme;

            return Aparelho.Pacotes
                .Where(p => _tratam.TryGetValue(p, out var tratadas) && tratadas.Contains(chave))
                .Where(p => intent.Package == null || intent.Package == p)
                .ToList();
        }

        private static void IniciarActivity(Intent intent)
        {
            var anterior = EmFrente == null ? Topo : null;
            anterior?.Pausar();

            var nova = (Activity)Activator.CreateInstance(intent.Componente);
            nova.Anexar(Application, intent);
            Pilha.Add(nova);
            EmFrente = null;
            nova.Retomar();

            if (anterior != null)
                Parar(anterior);
        }

        /// <summary>
        /// An activity that keeps no history ends when the user leaves it.
        /// </summary>
        private static void Parar(Activity activity)
        {
            activity.Parar();
            if (activity.SemHistorico)
            {
                Pilha.Remove(activity);
                activity.Destruir();
            }
        }

        public static void Finish(Activity activity)
        {
            Laco.Postar(() =>
            {
                if (!Pilha.Contains(activity))
                    return;

                var eraTopo = activity == Topo;
                activity.Pausar();
                Pilha.Remove(activity);
                if (eraTopo && EmFrente == null && Topo != null)
                    Topo.Retomar();
                activity.Destruir();

                if (Pilha.Count == 0 && EmFrente == null)
                    EmFrente = "home";
            });
        }

        private static void MostrarOutroApp(string descricao)
        {
            if (EmFrente == null && Topo != null)
                Parar(Topo);
            EmFrente = descricao;
        }

        /// <summary>
        /// The phone's back key: closes an open popup, comes back from another app, or hands the
        /// key to the activity in front.
        /// </summary>
        public static void Voltar()
        {
            if (Popup != null)
            {
                Popup = null;
                return;
            }

            if (EmFrente == "home")
                return;

            if (EmFrente != null)
            {
                EmFrente = null;
                if (Topo != null)
                    Topo.Retomar();
                else
                    EmFrente = "home";
                return;
            }

            Topo?.OnBackPressed();
        }

        private static Type ComponentePorAcao<T>(Intent intent) where T : Attribute
        {
            if (intent.Componente != null)
                return intent.Componente;

            return TiposComAtributo<T>().FirstOrDefault(t =>
                t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
        }

        public static ComponentName StartService(Intent intent)
        {
            // As since Android 5.0, a service is started only by an explicit intent.
            var tipo = intent.Componente ?? throw new ArgumentException("Service Intent must be explicit: " + intent.Action);

            Laco.Postar(() =>
            {
                var servico = ObterServico(tipo);
                servico.Iniciado = true;
                servico.OnStartCommand(intent, StartCommandFlags.None, ++_inicioServico);
            });
            return new ComponentName(Pacote, tipo.FullName);
        }

        private static Service ObterServico(Type tipo)
        {
            if (!Servicos.TryGetValue(tipo, out var servico))
            {
                servico = (Service)Activator.CreateInstance(tipo);
                Servicos[tipo] = servico;
                servico.OnCreate();
            }
            return servico;
        }

        public static bool BindService(Intent intent, IServiceConnection conexao)
        {
            var tipo = ComponentePorAcao<ServiceAttribute>(intent);
            if (tipo == null)
                return false;

            Laco.Postar(() =>
            {
                var servico = ObterServico(tipo);
                if (servico.Conexoes.Contains(conexao))
                    return;

                servico.Binder = servico.Binder ?? servico.OnBind(intent);
                servico.Conexoes.Add(conexao);
                conexao.OnServiceConnected(new ComponentName(Pacote, tipo.FullName), servico.Binder);
            });
            return true;
        }

        public static void UnbindService(IServiceConnection conexao)
        {
            var servico = Servicos.Values.FirstOrDefault(s => s.Conexoes.Contains(conexao));
            if (servico == null)
                return;

            servico.Conexoes.Remove(conexao);
            if (servico.Conexoes.Count == 0)
            {
                servico.OnUnbind(null);
                if (!servico.Iniciado)
                {
                    Servicos.Remove(servico.GetType());
                    servico.OnDestroy();
                }
            }
        }

        public static void SendBroadcast(Intent intent)
        {
            var tipos = intent.Componente != null
                ? new[] { intent.Componente }
                : TiposComAtributo<BroadcastReceiverAttribute>()
                    .Where(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)))
                    .ToArray();

            foreach (var tipo in tipos)
                Laco.Postar(() => ((BroadcastReceiver)Activator.CreateInstance(tipo)).OnReceive(Application, intent));
        }

        /// <summary>
        /// Where the app keeps its files: the device's data folder.
        /// </summary>
        public static string Arquivo(string nome)
        {
            Directory.CreateDirectory(Aparelho.PastaDados);
            return Path.Combine(Aparelho.PastaDados, nome);
        }

        /// <summary>
        /// The app's Resource class: nested classes (Id, Layout, Drawable, String) of named ids.
        /// </summary>
        public static int IdDoRecurso(string tipo, string nome)
        {
            var campo = ClasseDoRecurso(tipo)?.GetField(nome);
            return campo == null ? 0 : (int)campo.GetValue(null);
        }

        public static string NomeDoRecurso(int id)
        {
            return Recurso().GetNestedTypes()
                .SelectMany(t => t.GetFields())
                .Where(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id)
                .Select(f => f.Name)
                .FirstOrDefault();
        }

        private static Type ClasseDoRecurso(string tipo)
        {
            return Recurso().GetNestedTypes().FirstOrDefault(t => string.Equals(t.Name, tipo, StringComparison.OrdinalIgnoreCase));
        }

        private static Type Recurso()
        {
            return Aplicativo.GetTypes().First(t => t.Name == "Resource" && t.DeclaringType == null);
        }
    }
}
