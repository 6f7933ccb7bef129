// Stand-in for the phone the app runs on: it starts the app's launcher activity on the Android
// stand-in, runs the user's commands on the main thread, waits until the app is idle and prints
// the screen (the activity in front and each view with an id, popups, notifications, what went to
// other apps, push tags, the sound playing, uncaught errors).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Sistema;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Com.Google.Android.Exoplayer;
using Com.OneSignal;
using Facebook;

namespace Dispositivo
{
    /// <summary>
    /// Drives the app as a user would. Each command line is split into at most three words and run
    /// on the main loop through NaTela. NaTela records any exception the app throws in
    /// Sistema.Erros, except ComandoInvalido, which it rethrows. Executar then waits for the loop
    /// to go idle before drawing the screen. A bad command, an unparsable number or an index out of
    /// range is answered with "?? " followed by the screen as it stands. The counters of shown
    /// entries are kept per instance, so each screen lists only the log lines, sent intents,
    /// Facebook posts and errors that were added after the previous screen. ObservadorRede adjusts
    /// Sistema.Laco.RequisicoesEmVoo as requests go out and answers come back, and it marks
    /// activity on each answer.
    /// </summary>
    public sealed class Telefone
    {
        public const string Comandos = "open | tap ID | type ID TEXTO | check ID | item ID|popup N | back | home | media play|pause|playpause|stop|hook"
            + " | notification N [tap|dismiss|AÇÃO] | push CHAVE=VALOR | focus gain|loss|transient|duck | url ENDEREÇO | log | wait SEGUNDOS | quit";

        private int _enviadosMostrados;
        private int _errosMostrados;
        private int _publicacoesMostradas;
        private int _registroMostrado;

        public Telefone(Aparelho aparelho)
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", aparelho.PastaDados);
            DiagnosticListener.AllListeners.Subscribe(new ObservadorRede());
            Sistema.Ligar(aparelho, typeof(Radio.App.Droid.Setup).Assembly);
        }

        /// <summary>
        /// Runs one command as the user gives it and answers the screen after it.
        /// </summary>
        public string Executar(string linha)
        {
            var partes = linha.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (partes.Length == 0 ? string.Empty : partes[0])
                {
                    case "open": NaTela(Sistema.AbrirAplicativo); break;
                    // A tap calls PerformClick on the view found by its id name. It sends none of
                    // the touch events a real screen would, so the app's touch listeners do not
                    // run.
                    case "tap": NaTela(() => Visivel(partes[1]).PerformClick()); break;
                    // Typing replaces the whole text in one step instead of sending key events as
                    // a real keyboard does.
                    case "type": NaTela(() => Digitar(Visivel(partes[1]), partes.Length > 2 ? partes[2] : string.Empty)); break;
                    case "check": NaTela(() => Visivel<CompoundButton>(partes[1]).PerformClick()); break;
                    case "item": NaTela(() => Escolher(partes[1], int.Parse(partes[2]) - 1)); break;
                    case "back": NaTela(Sistema.Voltar); break;
                    case "home": NaTela(() => Sistema.StartActivity(new Intent(Intent.ActionMain).AddCategory(Intent.CategoryHome))); break;
                    case "media": NaTela(() => TeclaDeMidia(partes[1])); break;
                    case "notification": NaTela(() => Notificacao(int.Parse(partes[1]) - 1, partes.Length > 2 ? partes[2] : "tap")); break;
                    case "push": NaTela(() => Push(linha.Trim().Substring(4).Trim())); break;
                    case "focus": NaTela(() => Foco(partes[1])); break;
                    case "url": NaTela(() => Primeira<WebView>(Sistema.Topo?.Conteudo).Navegar(partes[1])); break;
                    case "log": return Registro() + Tela();
                    case "wait": Thread.Sleep((int)(double.Parse(partes[1], CultureInfo.InvariantCulture) * 1000)); break;
                    default: throw new ComandoInvalido("comandos: " + Comandos);
                }
            }
            catch (System.Exception e) when (e is ComandoInvalido || e is FormatException || e is IndexOutOfRangeException || e is ArgumentOutOfRangeException)
            {
                return "?? " + e.Message + "\n" + Tela();
            }

            Sistema.Laco.EsperarOcioso();
            return Tela();
        }

        /// <summary>
        /// What the app throws while handling the user's input is an uncaught error of the app.
        /// </summary>
        private static void NaTela(Action acao)
        {
            Sistema.Laco.Executar(() =>
            {
                try
                {
                    acao();
                }
                catch (ComandoInvalido)
                {
                    throw;
                }
                catch (System.Exception e)
                {
                    Sistema.Erros.Add(e.ToString());
                }
            });
        }

        private static View Visivel(string nome)
        {
            return Visivel<View>(nome);
        }

        private static T Visivel<T>(string nome) where T : View
        {
            if (Sistema.EmFrente != null || Sistema.Topo == null)
                throw new ComandoInvalido("o app não está na frente");

            var id = Sistema.IdDoRecurso("Id", nome);
            var view = Todas(Sistema.Topo.Conteudo).OfType<T>().FirstOrDefault(v => v.Id == id)
                ?? throw new ComandoInvalido("não há " + nome + " na tela");
            if (!Visivel(view))
                throw new ComandoInvalido(nome + " não está visível");
            if (!view.Enabled)
                throw new ComandoInvalido(nome + " está desabilitado");
            return view;
        }

        private static bool Visivel(View view)
        {
            for (var v = view; v != null; v = v.Parent)
            {
                if (v.Visibility != ViewStates.Visible)
                    return false;
            }
            return true;
        }

        private static IEnumerable<View> Todas(View raiz)
        {
            if (raiz == null)
                yield break;
            yield return raiz;
            if (raiz is ViewGroup grupo)
            {
                for (var i = 0; i < grupo.ChildCount; i++)
                {
                    foreach (var view in Todas(grupo.GetChildAt(i)))
                        yield return view;
                }
            }
        }

        private static T Primeira<T>(View raiz) where T : View
        {
            return Todas(raiz).OfType<T>().FirstOrDefault(Visivel) ?? throw new ComandoInvalido("não há " + typeof(T).Name + " na tela");
        }

        private static void Digitar(View view, string texto)
        {
            if (view is EditText edicao)
                edicao.Text = texto;
            else if (view is ProgressBar barra)
                barra.MudarProgresso(int.Parse(texto), true);
            else
                throw new ComandoInvalido("não se digita em " + view.GetType().Name);
        }

        private static void Escolher(string nome, int posicao)
        {
            if (nome == "popup")
            {
                var popup = Sistema.Popup ?? throw new ComandoInvalido("não há popup aberto");
                popup.Escolher(posicao);
                return;
            }

            var lista = Visivel<ListView>(nome);
            // The position is also passed as the item id, whereas Android's ListView passes the id
            // its adapter gives for that position.
            lista.PerformItemClick(lista.GetChildAt(posicao), posicao, posicao);
        }

        private static void TeclaDeMidia(string tecla)
        {
            var codigos = new Dictionary<string, Keycode>
            {
                { "play", Keycode.MediaPlay }, { "pause", Keycode.MediaPause }, { "playpause", Keycode.MediaPlayPause },
                { "stop", Keycode.MediaStop }, { "hook", Keycode.Headsethook },
            };
            if (!codigos.TryGetValue(tecla, out var codigo))
                throw new ComandoInvalido("teclas: " + string.Join(", ", codigos.Keys));

            foreach (var acao in new[] { KeyEventActions.Down, KeyEventActions.Up })
            {
                var intent = new Intent(Intent.ActionMediaButton);
                intent.PutExtra(Intent.ExtraKeyEvent, new KeyEvent(acao, codigo));
                Sistema.SendBroadcast(intent);
            }
        }

        /// <summary>
        /// Tapping runs the content intent (and takes away an auto-cancel notification),
        /// dismissing runs the delete intent, an action's title runs that action.
        /// </summary>
        private static void Notificacao(int posicao, string acao)
        {
            var item = Sistema.Notificacoes.ElementAt(posicao);
            var notificacao = item.Value;
            if (acao == "tap")
            {
                if (notificacao.CancelarAoTocar)
                    Sistema.Notificacoes.Remove(item.Key);
                notificacao.IntentConteudo?.Send();
            }
            else if (acao == "dismiss")
            {
                if (notificacao.EmAndamento)
                    throw new ComandoInvalido("uma notificação em andamento não se dispensa");
                Sistema.Notificacoes.Remove(item.Key);
                notificacao.IntentExclusao?.Send();
            }
            else
            {
                notificacao.Acoes.FirstOrDefault(a => string.Equals(a.Key, acao, StringComparison.OrdinalIgnoreCase)).Value?.Send();
            }
        }

        private static void Push(string chaveValor)
        {
            var igual = chaveValor.IndexOf('=');
            if (igual <= 0)
                throw new ComandoInvalido("push CHAVE=VALOR");
            var dados = new Dictionary<string, object> { { chaveValor.Substring(0, igual), chaveValor.Substring(igual + 1) } };
            if (!OneSignal.Receber(string.Empty, dados))
                throw new ComandoInvalido("o app não se registrou para receber push");
        }

        private static void Foco(string mudanca)
        {
            var focos = new Dictionary<string, AudioFocus>
            {
                { "gain", AudioFocus.Gain }, { "loss", AudioFocus.Loss }, { "transient", AudioFocus.LossTransient }, { "duck", AudioFocus.LossTransientCanDuck },
            };
            var dono = Sistema.DonoFocoAudio ?? throw new ComandoInvalido("nenhum app tem o foco de áudio");
            dono.OnAudioFocusChange(focos[mudanca]);
        }

        /// <summary>
        /// What the app wrote to its log since the last time it was shown.
        /// </summary>
        private string Registro()
        {
            var registro = new StringBuilder();
            lock (Sistema.Registro)
            {
                for (; _registroMostrado < Sistema.Registro.Count; _registroMostrado++)
                    registro.AppendLine("-- log: " + Sistema.Registro[_registroMostrado]);
            }
            return registro.ToString();
        }

        public string Tela()
        {
            var tela = new StringBuilder();
            Sistema.Laco.Executar(() => Desenhar(tela));
            return tela.ToString();
        }

        private void Desenhar(StringBuilder tela)
        {
            if (Sistema.EmFrente == null && Sistema.Topo != null)
            {
                tela.AppendLine("== " + Sistema.Topo.GetType().Name);
                Desenhar(Sistema.Topo.Conteudo, tela);
            }
            else
            {
                tela.AppendLine(Sistema.EmFrente == "home" ? "== tela inicial do telefone" : "== outro app: " + Sistema.EmFrente);
            }

            if (Sistema.Popup != null)
                tela.AppendLine("-- popup: " + string.Join("  ", Sistema.Popup.Itens.Select((i, n) => (n + 1) + ". " + i.Title)));

            var posicao = 0;
            foreach (var notificacao in Sistema.Notificacoes.Values)
            {
                tela.AppendLine("-- notificação " + ++posicao + ": \"" + notificacao.Titulo + "\" \"" + notificacao.Texto + "\""
                    + (notificacao.EmAndamento ? " [em andamento]" : string.Empty)
                    + (notificacao.Acoes.Count > 0 ? " ações: " + string.Join(", ", notificacao.Acoes.Select(a => a.Key)) : string.Empty));
            }

            var som = Reprodutor.Tocando;
            if (som != null && som.PlaybackState == ExoPlayer.StateReady)
                tela.AppendLine("-- som: " + som.Uri + " volume " + Math.Round(som.Volume * 100) + "%");

            if (OneSignal.Tags.Count > 0)
                tela.AppendLine("-- tags: " + string.Join(", ", OneSignal.Tags.Select(t => t.Key + "=" + t.Value)));

            for (; _enviadosMostrados < Sistema.Enviados.Count; _enviadosMostrados++)
                tela.AppendLine("-- enviado: " + Sistema.Enviados[_enviadosMostrados]);

            lock (FacebookClient.Publicacoes)
            {
                for (; _publicacoesMostradas < FacebookClient.Publicacoes.Count; _publicacoesMostradas++)
                    tela.AppendLine("-- facebook: " + FacebookClient.Publicacoes[_publicacoesMostradas]);
            }

            for (; _errosMostrados < Sistema.Erros.Count; _errosMostrados++)
                tela.AppendLine("!! erro: " + Sistema.Erros[_errosMostrados].Split('\n')[0]);
        }

        /// <summary>
        /// Each view with an id, flat; a hidden one in a single line without what it holds; a
        /// list's items as their texts.
        /// </summary>
        private static void Desenhar(View view, StringBuilder tela)
        {
            var nome = view.Id == -1 ? null : Sistema.NomeDoRecurso(view.Id);
            if (view.Visibility != ViewStates.Visible)
            {
                if (nome != null)
                    tela.AppendLine("  " + view.GetType().Name + " " + nome + " [" + view.Visibility.ToString().ToLowerInvariant() + "]");
                return;
            }

            if (nome != null)
                tela.AppendLine("  " + Descrever(view, nome));

            if (view is ListView lista)
            {
                for (var i = 0; i < lista.ChildCount; i++)
                {
                    var textos = Todas(lista.GetChildAt(i)).OfType<TextView>().Where(t => t.Id != -1).Select(t => Texto(t.Text));
                    tela.AppendLine("    " + (i + 1) + ". " + string.Join(" | ", textos));
                }
            }
            else if (view is ViewGroup grupo)
            {
                for (var i = 0; i < grupo.ChildCount; i++)
                    Desenhar(grupo.GetChildAt(i), tela);
            }
        }

        private static string Descrever(View view, string nome)
        {
            var texto = new StringBuilder();
            if (view is CompoundButton botao)
                texto.Append(botao.Checked ? "[x] " : "[ ] ");
            texto.Append(view.GetType().Name + " " + nome);
            if (view is TextView textView && textView.Text.Length > 0)
                texto.Append(" " + (textView.Senha ? "\"" + new string('•', textView.Text.Length) + "\"" : Texto(textView.Text)));
            if (view is SeekBar barra)
                texto.Append(" " + barra.Progress + "/" + barra.Max);
            if (view is WebView web)
                texto.Append(" " + web.Url);
            if (!view.Enabled)
                texto.Append(" [desabilitado]");
            if (view.Alpha < 1)
                texto.Append(" [apagado]");
            return texto.ToString();
        }

        private static string Texto(string texto)
        {
            return "\"" + texto.Replace("\r\n", " / ").Replace("\n", " / ") + "\"";
        }

        private sealed class ComandoInvalido : System.Exception
        {
            public ComandoInvalido(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// Counts the app's HTTP requests in flight, so the phone waits for their answers.
        /// </summary>
        private sealed class ObservadorRede : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(DiagnosticListener value)
            {
                if (value.Name == "HttpHandlerDiagnosticListener")
                    value.Subscribe(this, (nome, a, b) => nome == "System.Net.Http.Request" || nome == "System.Net.Http.Response");
            }

            public void OnNext(KeyValuePair<string, object> value)
            {
                if (value.Key == "System.Net.Http.Request")
                {
                    Interlocked.Increment(ref Sistema.Laco.RequisicoesEmVoo);
                }
                else if (value.Key == "System.Net.Http.Response")
                {
                    Interlocked.Decrement(ref Sistema.Laco.RequisicoesEmVoo);
                    Sistema.Laco.MarcarAtividade();
                }
            }

            public void OnCompleted()
            {
            }

            public void OnError(System.Exception error)
            {
            }
        }
    }
}
