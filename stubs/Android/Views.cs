// Stand-in for Android's views and widgets (Mono.Android is not served by any registry here):
// plain objects that keep their text, state and visibility, raise their events when the device
// acts on them, and are built from the app's layouts by the LayoutInflater. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; private set; }

        public int Id { get; set; } = -1;

        public ViewStates Visibility { get; set; }

        public float Alpha { get; set; } = 1f;

        public float TranslationX { get; set; }

        public bool Enabled { get; set; } = true;

        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.MarginLayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

        public ViewGroup Parent { get; internal set; }

        /// <summary>
        /// Nothing is drawn, so there is no layout pass to run again.
        /// </summary>
        public void RequestLayout()
        {
        }

        public event EventHandler Click;

        public virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public virtual View FindViewById(int id)
        {
            return Id == id ? this : null;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return FindViewById(id) as T;
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> _filhos = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount
        {
            get { return _filhos.Count; }
        }

        /// <summary>
        /// An index out of range throws here, as a List does, unlike Android, which returns null.
        /// </summary>
        public View GetChildAt(int index)
        {
            return _filhos[index];
        }

        /// <summary>
        /// Unlike Android, which throws when the child already has a parent, this stub takes any
        /// view and only repoints its Parent, so a view can sit in two groups.
        /// </summary>
        public void AddView(View child)
        {
            child.Parent = this;
            _filhos.Add(child);
        }

        /// <summary>
        /// The removed children keep their Parent here, unlike Android, which clears it.
        /// </summary>
        public void RemoveAllViews()
        {
            _filhos.Clear();
        }

        public override View FindViewById(int id)
        {
            return base.FindViewById(id) ?? _filhos.Select(f => f.FindViewById(id)).FirstOrDefault(v => v != null);
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int LeftMargin { get; set; }
        }
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1
    }

    public enum Keycode
    {
        Headsethook = 79,
        MediaPlayPause = 85,
        MediaStop = 86,
        MediaNext = 87,
        MediaPrevious = 88,
        MediaPlay = 126,
        MediaPause = 127
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; private set; }

        public Keycode KeyCode { get; private set; }
    }

    public interface IMenuItem
    {
        int ItemId { get; }

        string Title { get; }
    }

    public interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);

        IMenuItem FindItem(int id);
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    internal sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay
        {
            get { return new Display(); }
        }
    }

    public class Display : Java.Lang.Object
    {
        public void GetSize(Point outSize)
        {
            outSize.X = Sistema.Sistema.Aparelho.LarguraTela;
            outSize.Y = Sistema.Sistema.Aparelho.AlturaTela;
        }
    }

    /// <summary>
    /// Builds the view tree of a layout: each element becomes the view of that name (a widget of
    /// Android's or a full type name), with its id, text, visibility, size, checked, max and
    /// progress; &lt;include layout="@layout/x"/&gt; takes the other layout's root in its place.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        public static readonly XNamespace NsAndroid = "http://schemas.android.com/apk/res/android";

        private readonly Context _contexto;

        public LayoutInflater(Context context)
        {
            _contexto = context;
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            // Unlike Android, whose Inflate(resource, root) returns the root when one is given,
            // this stub adds the view to root and always returns the inflated view.
            var view = Criar(CarregarLayout(_contexto, resource));
            root?.AddView(view);
            return view;
        }

        /// <summary>
        /// The layout's XML with its includes in place, as the views are built from it.
        /// </summary>
        public static XElement CarregarLayout(Context contexto, int resource)
        {
            XElement raiz;
            using (var xml = contexto.Resources.GetLayout(resource))
                raiz = XDocument.Load(xml).Root;

            foreach (var inclusao in raiz.DescendantsAndSelf("include").ToList())
            {
                var nome = ((string)inclusao.Attribute("layout")).Substring("@layout/".Length);
                var incluido = CarregarLayout(contexto, contexto.Resources.GetIdentifier(nome, "layout", null));
                if (inclusao == raiz)
                    return incluido;
                inclusao.ReplaceWith(incluido);
            }
            return raiz;
        }

        private View Criar(XElement elemento)
        {
            var view = (View)Activator.CreateInstance(TipoDaView(elemento.Name.LocalName), _contexto);
            var densidade = _contexto.Resources.DisplayMetrics.Density;

            foreach (var atributo in elemento.Attributes().Where(a => a.Name.Namespace == NsAndroid))
            {
                var valor = atributo.Value;
                switch (atributo.Name.LocalName)
                {
                    case "id":
                        view.Id = _contexto.Resources.GetIdentifier(valor.Substring(valor.IndexOf('/') + 1), "id", null);
                        break;
                    case "text":
                        ((TextView)view).Text = valor.StartsWith("@string/")
                            ? _contexto.Resources.GetString(_contexto.Resources.GetIdentifier(valor.Substring(8), "string", null))
                            : valor;
                        break;
                    case "visibility":
                        view.Visibility = (ViewStates)Enum.Parse(typeof(ViewStates), valor, true);
                        break;
                    case "layout_width":
                        view.LayoutParameters.Width = Medida(valor, densidade);
                        break;
                    case "layout_height":
                        view.LayoutParameters.Height = Medida(valor, densidade);
                        break;
                    case "checked":
                        ((CompoundButton)view).Checked = bool.Parse(valor);
                        break;
                    case "max":
                        ((ProgressBar)view).Max = int.Parse(valor);
                        break;
                    case "inputType":
                        ((TextView)view).Senha = valor.Contains("Password");
                        break;
                }
            }

            if (view is ViewGroup grupo)
            {
                foreach (var filho in elemento.Elements())
                    grupo.AddView(Criar(filho));
            }
            return view;
        }

        private static int Medida(string valor, float densidade)
        {
            if (valor == "match_parent" || valor == "fill_parent")
                return ViewGroup.LayoutParams.MatchParent;
            if (valor == "wrap_content")
                return ViewGroup.LayoutParams.WrapContent;
            var numero = float.Parse(Regex.Match(valor, @"[\d.]+").Value, System.Globalization.CultureInfo.InvariantCulture);
            // Only dp and dip are scaled; any other unit, sp included, is taken as pixels here,
            // unlike Android, which scales sp by the font scale and converts pt, in and mm.
            return (int)(valor.EndsWith("dp") || valor.EndsWith("dip") ? numero * densidade : numero);
        }

        private static Type TipoDaView(string nome)
        {
            if (nome.Contains("."))
            {
                return AssemblyLoadContext.GetLoadContext(typeof(View).Assembly).Assemblies
                    .Select(a => a.GetType(nome))
                    .First(t => t != null);
            }

            return new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }
                .Select(ns => typeof(View).Assembly.GetType(ns + nome))
                .First(t => t != null);
        }
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        private string _text = string.Empty;

        public TextView(Context context) : base(context)
        {
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get { return _text; }
            set
            {
                var novo = value ?? string.Empty;
                // Setting the same text raises no TextChanged here, unlike Android's setText,
                // which notifies its text watchers on every call.
                if (novo == _text)
                    return;
                _text = novo;
                TextChanged?.Invoke(this, new TextChangedEventArgs(novo));
            }
        }

        /// <summary>
        /// Set from inputType: the device shows the text as dots.
        /// </summary>
        public bool Senha { get; set; }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class CompoundButton : Button
    {
        private bool _checked;

        public CompoundButton(Context context) : base(context)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get { return _checked; }
            set
            {
                if (value == _checked)
                    return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public virtual void Toggle()
        {
            Checked = !Checked;
        }

        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; private set; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }

    /// <summary>
    /// Checking one unchecks the others of its RadioGroup; tapping a checked one keeps it.
    /// </summary>
    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
            CheckedChange += (s, e) =>
            {
                if (!e.IsChecked || !(Parent is RadioGroup grupo))
                    return;
                for (var i = 0; i < grupo.ChildCount; i++)
                {
                    if (grupo.GetChildAt(i) is RadioButton outro && outro != this)
                        outro.Checked = false;
                }
            };
        }

        public override void Toggle()
        {
            Checked = true;
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }
    }

    public class ProgressBar : View
    {
        private int _progress;

        public ProgressBar(Context context) : base(context)
        {
        }

        public int Max { get; set; } = 100;

        public int Progress
        {
            get { return _progress; }
            set { MudarProgresso(value, false); }
        }

        /// <summary>
        /// The device moves a seek bar as the user does (fromUser true).
        /// </summary>
        public void MudarProgresso(int progress, bool fromUser)
        {
            var novo = Math.Max(0, Math.Min(Max, progress));
            if (novo == _progress)
                return;
            _progress = novo;
            AoMudarProgresso(fromUser);
        }

        protected virtual void AoMudarProgresso(bool fromUser)
        {
        }
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context)
        {
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        protected override void AoMudarProgresso(bool fromUser)
        {
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, fromUser));
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
            {
                SeekBar = seekBar;
                Progress = progress;
                FromUser = fromUser;
            }

            public SeekBar SeekBar { get; private set; }

            public int Progress { get; private set; }

            public bool FromUser { get; private set; }
        }
    }

    public static class AdapterView
    {
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(View view, int position, long id)
            {
                View = view;
                Position = position;
                Id = id;
            }

            public View View { get; private set; }

            public int Position { get; private set; }

            public long Id { get; private set; }
        }
    }

    /// <summary>
    /// Its items are its child views.
    /// </summary>
    public class ListView : ViewGroup
    {
        /// <summary>
        /// Unlike Android's ListView, whose AddView throws and whose items come from an adapter,
        /// this stub takes its items as added children.
        /// </summary>
        public ListView(Context context) : base(context)
        {
        }

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        public bool PerformItemClick(View view, int position, long id)
        {
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(view, position, id));
            return ItemClick != null;
        }
    }

    /// <summary>
    /// Show puts the popup on the screen; the device picks one of its items.
    /// </summary>
    public class PopupMenu : Java.Lang.Object
    {
        private readonly Cardapio _menu = new Cardapio();

        /// <summary>
        /// The context and anchor are ignored here, unlike Android, which uses them to place the
        /// popup.
        /// </summary>
        public PopupMenu(Context context, View anchor)
        {
        }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public IMenu Menu
        {
            get { return _menu; }
        }

        public IReadOnlyList<IMenuItem> Itens
        {
            get { return _menu.Itens.OrderBy(i => i.Ordem).ToList(); }
        }

        public void Show()
        {
            Sistema.Sistema.Popup = this;
        }

        public void Escolher(int posicao)
        {
            Sistema.Sistema.Popup = null;
            MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(Itens[posicao]));
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(IMenuItem item)
            {
                Item = item;
            }

            public IMenuItem Item { get; private set; }
        }

        private sealed class Cardapio : IMenu
        {
            public List<Item> Itens { get; } = new List<Item>();

            public IMenuItem Add(int groupId, int itemId, int order, string title)
            {
                var item = new Item { ItemId = itemId, Ordem = order, Title = title };
                Itens.Add(item);
                return item;
            }

            public IMenuItem FindItem(int id)
            {
                return Itens.FirstOrDefault(i => i.ItemId == id);
            }
        }

        private sealed class Item : IMenuItem
        {
            public int ItemId { get; set; }

            public int Ordem { get; set; }

            public string Title { get; set; }
        }
    }
}

namespace Android.Webkit
{
    public enum ClientError
    {
        Unknown = -1,
        Connect = -6
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return false;
        }

        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
        {
        }
    }

    /// <summary>
    /// Loads a page over HTTP and tells its client: started, then finished, with an error first
    /// when the page can't be had.
    /// </summary>
    public class WebView : View
    {
        private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private WebViewClient _client = new WebViewClient();

        public WebView(Context context) : base(context)
        {
        }

        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client)
        {
            _client = client;
        }

        public async void LoadUrl(string url)
        {
            Url = url;
            _client.OnPageStarted(this, url, null);
            try
            {
                // A non-success status goes to OnReceivedError here, unlike Android, which reports
                // HTTP errors through OnReceivedHttpError and keeps this callback for failures to
                // load.
                using (var resposta = await _http.GetAsync(url))
                    resposta.EnsureSuccessStatusCode();
            }
            catch (System.Exception e)
            {
                _client.OnReceivedError(this, e is HttpRequestException ? ClientError.Connect : ClientError.Unknown, e.Message, url);
            }
            _client.OnPageFinished(this, url);
        }

        /// <summary>
        /// The user follows a link in the page (the device's url command).
        /// </summary>
        public void Navegar(string url)
        {
            if (!_client.ShouldOverrideUrlLoading(this, url))
                LoadUrl(url);
        }
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    public interface ISpanned
    {
    }

    public static class Html
    {
        /// <summary>
        /// The text of an HTML fragment: line breaks for br and paragraph ends, no tags, entities
        /// decoded.
        /// </summary>
        public static ISpanned FromHtml(string source)
        {
            var texto = Regex.Replace(source ?? string.Empty, @"<br\s*/?>|</p>|</h\d>|</li>", "\n", RegexOptions.IgnoreCase);
            texto = Regex.Replace(texto, "<[^>]*>", string.Empty);
            return new Texto(WebUtility.HtmlDecode(texto).Trim());
        }

        private sealed class Texto : Java.Lang.Object, ISpanned
        {
            private readonly string _texto;

            public Texto(string texto)
            {
                _texto = texto;
            }

            public override string ToString()
            {
                return _texto;
            }
        }
    }
}

namespace Android.Text.Util
{
    [Flags]
    public enum MatchOptions
    {
        WebUrls = 1,
        EmailAddresses = 2,
        PhoneNumbers = 4,
        MapAddresses = 8,
        All = 15
    }

    public static class Linkify
    {
        /// <summary>
        /// Links are not drawn here; it says whether the text holds one.
        /// </summary>
        public static bool AddLinks(Android.Widget.TextView text, MatchOptions mask)
        {
            // The mask is ignored and nothing is linked here, unlike Android, which looks only for
            // the chosen kinds and turns them into links.
            return Regex.IsMatch(text?.Text ?? string.Empty, @"https?://|www\.|@");
        }
    }
}

namespace Android.Animation
{
    /// <summary>
    /// Runs on the main thread: at its turn the property takes its last value and AnimationEnd
    /// is raised.
    /// </summary>
    public class ObjectAnimator : Java.Lang.Object
    {
        private readonly object _alvo;
        private readonly string _propriedade;
        private readonly float[] _valores;

        private ObjectAnimator(object alvo, string propriedade, float[] valores)
        {
            _alvo = alvo;
            _propriedade = propriedade;
            _valores = valores;
        }

        public event EventHandler AnimationEnd;

        public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values)
        {
            return new ObjectAnimator(target, propertyName, values);
        }

        public ObjectAnimator SetDuration(long duration)
        {
            // The duration is ignored; the value jumps to its end on the main loop, unlike
            // Android, which animates over the given time.
            return this;
        }

        public void Start()
        {
            Sistema.Sistema.Laco.Postar(() =>
            {
                _alvo.GetType().GetProperty(_propriedade, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                    .SetValue(_alvo, _valores.Last());
                AnimationEnd?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Density { get; set; }
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            // Only Dip is converted here; Android also converts sp, pt, in and mm.
            return unit == ComplexUnitType.Dip ? value * metrics.Density : value;
        }
    }

    public static class Log
    {
        public static int Info(string tag, string msg)
        {
            lock (Sistema.Sistema.Registro)
                Sistema.Sistema.Registro.Add(tag + ": " + msg);
            // Always 0 here, unlike Android, which returns the number of bytes written.
            return 0;
        }
    }
}

namespace Android.Graphics
{
    public class Point : Java.Lang.Object
    {
        public int X { get; set; }

        public int Y { get; set; }
    }

    /// <summary>
    /// An image's bytes; nothing is decoded or drawn.
    /// </summary>
    public class Bitmap : Java.Lang.Object
    {
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }

            public int InSampleSize { get; set; }

            public int OutHeight { get; set; }

            public int OutWidth { get; set; }
        }

        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
        {
            // The resources and id are ignored and an empty Bitmap always comes back, unlike
            // Android, which decodes the resource and gives null when it can't.
            return new Bitmap();
        }

        public static Task<Bitmap> DecodeByteArrayAsync(byte[] data, int offset, int length, Options opts)
        {
            // OutWidth and OutHeight stay unset for a bounds-only decode here, unlike Android,
            // which fills them; the offset, length and data are ignored.
            return Task.FromResult(opts != null && opts.InJustDecodeBounds ? null : new Bitmap());
        }
    }
}
