// Replacement for the radio station's web API (no registry serves it): an in-memory server on
// 127.0.0.1 that answers the app's EndPoints the way Api.Proxy sends them and Api.Request reads
// them, with the station's data read from its data folder. This file: start and stop, the stores,
// and the checks every EndPoint goes through (the "app" secret, the "token" session).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace RadioApi
{
    /// <summary>
    /// The station's web API. Its state lives in this object, so it outlasts a Parar and Iniciar
    /// on the same port. Tests may read and change the public data and stores between calls.
    /// </summary>
    public sealed partial class ServidorRadio
    {
        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        /// <summary>
        /// Guards the stores; every EndPoint is handled under it.
        /// </summary>
        private readonly object _trava = new object();
        private WebApplication _app;

        /// <param name="porta">0 takes a free port, known in Porta once started.</param>
        public ServidorRadio(string pastaDados, int porta = 0)
        {
            Porta = porta;
            Estacao = Ler<Estacao>(pastaDados, "estacao.json");
            Musicas = Ler<List<Musica>>(pastaDados, "musicas.json");
            Ceps = Ler<List<Cep>>(pastaDados, "ceps.json");
            Campanhas = Ler<List<Campanha>>(pastaDados, "campanhas.json");
            Programacao = Ler<List<Faixa>>(pastaDados, "programacao.json");
            Lugares = Ler<List<Lugar>>(pastaDados, "lugares.json");
            AppsITunes = Ler<List<AppITunes>>(pastaDados, "itunes.json");
        }

        public int Porta { get; private set; }

        public string UrlBase => "http://127.0.0.1:" + Porta + "/";

        /// <summary>
        /// The server's clock: the playlist's position and the dates of requests, ratings and
        /// listening time.
        /// </summary>
        public Func<DateTime> Agora { get; set; } = () => DateTime.Now;

        public Estacao Estacao { get; }
        public List<Musica> Musicas { get; }
        public List<Cep> Ceps { get; }
        public List<Campanha> Campanhas { get; }
        public List<Faixa> Programacao { get; }
        public List<Lugar> Lugares { get; }
        public List<AppITunes> AppsITunes { get; }

        public Dictionary<string, SessaoApi> Sessoes { get; } = new Dictionary<string, SessaoApi>();
        public List<Cadastro> Ouvintes { get; } = new List<Cadastro>();
        public List<Pedido> Pedidos { get; } = new List<Pedido>();
        public List<Avaliacao> Avaliacoes { get; } = new List<Avaliacao>();

        /// <summary>
        /// Seconds listened per listener (Cadastro.Id) and day.
        /// </summary>
        public Dictionary<(int Ouvinte, DateTime Dia), int> Audicoes { get; } = new Dictionary<(int Ouvinte, DateTime Dia), int>();

        /// <summary>
        /// Views per campaign id.
        /// </summary>
        public Dictionary<string, int> Visualizacoes { get; } = new Dictionary<string, int>();

        public void Iniciar()
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(2));
            builder.WebHost.UseKestrel(o => o.Listen(IPAddress.Loopback, Porta));
            _app = builder.Build();

            MapearApp();
            MapearOuvinte();
            MapearMusica();
            MapearExtras();

            _app.Start();
            Porta = new Uri(_app.Urls.First()).Port;
        }

        public void Parar()
        {
            if (_app == null)
                return;
            _app.StopAsync().GetAwaiter().GetResult();
            _app.DisposeAsync().AsTask().GetAwaiter().GetResult();
            _app = null;
        }

        /// <summary>
        /// Blocks until the process is asked to stop (Ctrl+C, SIGTERM).
        /// </summary>
        public void AguardarParada()
        {
            _app.WaitForShutdown();
        }

        private static T Ler<T>(string pasta, string arquivo)
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(pasta, arquivo)), Json);
        }

        /// <summary>
        /// What an EndPoint needs besides the app's secret.
        /// </summary>
        private enum Acesso
        {
            Livre,
            Sessao,
            Ouvinte
        }

        /// <summary>
        /// A call as an EndPoint handler sees it: form fields (empty when absent), the raw body of
        /// JSON calls, the session of the "token" header and this server's base URL as the
        /// caller reached it.
        /// </summary>
        private sealed class Chamada
        {
            public HttpContext Contexto;
            public IFormCollection Form;
            public string Corpo;
            public SessaoApi Sessao;
            public string Base;

            public string this[string campo] => Form == null ? string.Empty : Form[campo].ToString();

            public Cadastro Ouvinte => Sessao?.Ouvinte;
        }

        /// <summary>
        /// Maps a POST EndPoint. A missing or empty "app" header is HTTP 403; a wrong one, a missing
        /// session or listener are 200 with a failure Resposta; else the handler answers.
        /// </summary>
        private void Api(string rota, Acesso acesso, Func<Chamada, Resposta> tratar)
        {
            _app.MapPost("/" + rota, async (HttpContext ctx) =>
            {
                var segredo = ctx.Request.Headers["app"].ToString();
                if (string.IsNullOrEmpty(segredo))
                    return Results.StatusCode(StatusCodes.Status403Forbidden);

                var chamada = new Chamada { Contexto = ctx, Base = ctx.Request.Scheme + "://" + ctx.Request.Host + "/" };
                if (ctx.Request.HasFormContentType)
                    chamada.Form = await ctx.Request.ReadFormAsync();
                else
                    using (var leitor = new StreamReader(ctx.Request.Body, Encoding.UTF8))
                        chamada.Corpo = await leitor.ReadToEndAsync();

                Resposta resposta;
                lock (_trava)
                {
                    resposta = segredo != Estacao.Segredo
                        ? Falha(403, "Aplicativo não autorizado.", "o header app não confere com o segredo da rádio")
                        : Autorizar(chamada, acesso) ?? tratar(chamada);
                }
                return Results.Text(JsonSerializer.Serialize(resposta, Json), "application/json", Encoding.UTF8);
            });
        }

        private Resposta Autorizar(Chamada chamada, Acesso acesso)
        {
            if (acesso == Acesso.Livre)
                return null;

            var token = chamada.Contexto.Request.Headers["token"].ToString();
            if (string.IsNullOrEmpty(token) || !Sessoes.TryGetValue(token, out chamada.Sessao))
                return Falha(401, "Sua sessão expirou. Feche o aplicativo e abra de novo.", "token ausente ou desconhecido: '" + token + "'");
            if (acesso == Acesso.Ouvinte && chamada.Sessao.Ouvinte == null)
                return Falha(401, "Entre com sua conta para continuar.", "a sessão não tem ouvinte");
            return null;
        }

        private string NovaSessao(Chamada chamada, Cadastro ouvinte)
        {
            var token = Guid.NewGuid().ToString("N");
            Sessoes[token] = new SessaoApi { Dispositivo = chamada.Contexto.Request.Headers["device"].ToString(), Ouvinte = ouvinte };
            return token;
        }

        private static Resposta Ok(object detalhe, string texto = null)
        {
            return new Resposta { Codigo = 200, Detalhe = detalhe, Mensagem = texto == null ? null : new Mensagem { Texto = texto } };
        }

        private static Resposta Falha(int codigo, string texto, string interno)
        {
            return new Resposta { Codigo = codigo, Mensagem = new Mensagem { Texto = texto, Interno = interno } };
        }

        private static bool Igual(string a, string b)
        {
            return string.Equals((a ?? string.Empty).Trim(), (b ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Dates as Proxy sends them: "yyyy/MM/dd HH:mm:ss".
        /// </summary>
        private static bool LerData(string texto, out DateTime data)
        {
            return DateTime.TryParseExact(texto, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out data);
        }

        private static Resposta DataInvalida(string texto)
        {
            return Falha(400, "Não foi possível fazer a consulta desta data.", "data inválida: '" + texto + "'");
        }
    }
}
