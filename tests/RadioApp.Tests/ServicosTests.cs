// Tests of the core's services against the radio API replacement (stubs/RadioApi), grouped by
// service: each service call a job rests on, and the rules of Request and of the services' caches.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Acr.Settings;
using MvvmCross.Platform;
using Radio.App.Api;
using Radio.App.Model;
using Radio.App.Services;
using Xunit;

namespace Radio.App.Tests
{
    /// <summary>
    /// Sessions and accounts opened through the core's services, as the app's screens open them.
    /// </summary>
    internal static class Conta
    {
        /// <summary>
        /// Password given to every account these helpers create; EntrarPeloMenu and the login tests
        /// type this same value, so a later login matches the sign-up.
        /// </summary>
        public const string Senha = "senha-123";

        /// <summary>
        /// Token passed to every service call here; it never cancels, so each call runs to its end
        /// and the tests see only the service's own result.
        /// </summary>
        public static readonly CancellationToken Nenhum = CancellationToken.None;

        /// <summary>
        /// An anonymous session as InitViewModel opens it: token and station kept in Sessao.
        /// </summary>
        public static async Task<ApiSessao> AbrirSessaoAsync()
        {
            // The core is started before any Mvx.Resolve so the services can be resolved; the
            // helpers and tests call it again each time they need them.
            Nucleo.Iniciar();
            var app = Mvx.Resolve<IAppService>();
            var resposta = await app.IniciarSessaoAsync(1, 0, 0, 0, null, null, null, -22.9, -47.06, Nenhum);
            // The token is kept in Sessao because later calls take it from there; RequestTests
            // passes Sessao.Token to Request, and an unknown value there makes a service answer
            // 401.
            Sessao.Token = resposta.Detalhe.Token;
            // Sessao.Radio is what the tests read back, e.g. the station name and stream URL in
            // InicioAbreSessaoComARadioEAvisaVersaoAntiga.
            Sessao.Radio = app.AtualizarInfoRadio(resposta.Detalhe);
            return resposta.Detalhe;
        }

        /// <summary>
        /// A new listener signed up and logged in as CadastroViewModel does; returns its e-mail.
        /// </summary>
        public static async Task<string> CadastrarEEntrarAsync()
        {
            // Sign-up is done inside an anonymous session, so one is opened first.
            await AbrirSessaoAsync();
            // Eight hex digits of a new Guid make each e-mail unique, so repeated runs never hit
            // the rule that an e-mail can be registered only once.
            var email = "ouvinte-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@exemplo.example";
            var inclusao = await Mvx.Resolve<IOuvinteService>().IncluirAsync(new Ouvinte { Nome = "Fulano", Email = email, Pass = Senha }, Nenhum);
            // The sign-up is checked here, so a broken sign-up fails in this helper rather than
            // later in the test that called it.
            Assert.Equal(200, inclusao.Codigo);
            Assert.Contains(email, inclusao.Mensagem.Texto);
            // Here Detalhe is the token itself, not an object holding one as from
            // IniciarSessaoAsync; putting it in Sessao makes later calls act as the new listener.
            Sessao.Token = (await Mvx.Resolve<IAppService>().FazerLoginAsync(email, Senha, 0, 0, Nenhum)).Detalhe;
            return email;
        }

        /// <summary>
        /// Logs the listener in on the phone from the side menu's entry botao, as the user types
        /// it; answers the screen after Entrar.
        /// </summary>
        public static string EntrarPeloMenu(Telefone telefone, string email, string botao)
        {
            // The steps run in order: open the menu, tap the chosen entry, type the e-mail and
            // then Conta.Senha, so the account must have been made with that password.
            return telefone.Fazer("tap menuButton", "tap " + botao, "type usuarioEditText " + email, "type senhaEditText " + Senha, "tap entrarButton");
        }

        /// <summary>
        /// Changes a record the services keep in the local cache, e.g. to make it old.
        /// </summary>
        public static void MudarCache<T>(Action<T> mudar)
        {
            // The key is "syvario-" plus the type's short name, e.g. Model.Radio gives
            // "syvario-Radio" and Ouvinte gives "syvario-Ouvinte"; tests call this only after a
            // service call has cached the record.
            var settings = Mvx.Resolve<ISettings>();
            var chave = "syvario-" + typeof(T).Name;
            var valor = settings.Get<string>(chave).ToObject<T>();
            mudar(valor);
            // The changed record is written back as JSON under the same key, so the service's next
            // read sees the new field value.
            settings.Set(chave, valor.ToJson());
        }
    }

    /// <summary>
    /// Rules that Request applies to every service: no network, a wrong or empty secret, an unknown
    /// route, and a single retry.
    /// </summary>
    public class RequestTests
    {
        public RequestTests()
        {
            // xUnit builds a new instance for each test, so the core is started before every test
            // in this class.
            Nucleo.Iniciar();
        }

        [Fact]
        public async Task SemConexaoNadaChegaAoServidor()
        {
            var servidor = Servidor.Iniciar();
            // The stub's session count is taken first so the test can show afterwards that no
            // request reached it.
            var sessoes = servidor.Sessoes.Count;
            // The network flag is shared by all tests; the finally block turns it back on so later
            // tests are not left offline.
            Nucleo.Rede.Conectada = false;
            try
            {
                var resposta = await Mvx.Resolve<IAppService>().IniciarSessaoAsync(0, 0, Conta.Nenhum);
                Assert.Equal(401, resposta.Codigo);
                Assert.Equal("Você parece estar sem conexão internet.", resposta.Mensagem.Texto);
                // An unchanged count shows that the call stopped before sending anything.
                Assert.Equal(sessoes, servidor.Sessoes.Count);
            }
            finally
            {
                Nucleo.Rede.Conectada = true;
            }
        }

        [Fact]
        public async Task SegredoVazioEhAcessoNegadoEErradoTrazAFalhaDoServidor()
        {
            var app = Mvx.Resolve<IAppService>();
            try
            {
                // An empty secret fails without the server's own answer, with code 500, while a
                // wrong secret reaches the server and is refused with 403.
                Sessao.Secret = string.Empty;
                var negado = await app.IniciarSessaoAsync(0, 0, Conta.Nenhum);
                Assert.Equal(500, negado.Codigo);
                Assert.StartsWith("Seu acesso internet foi negado.", negado.Mensagem.Texto);

                Sessao.Secret = "outro-segredo";
                var recusado = await app.IniciarSessaoAsync(0, 0, Conta.Nenhum);
                Assert.Equal(403, recusado.Codigo);
                Assert.Equal("Aplicativo não autorizado.", recusado.Mensagem.Texto);
                // For a server refusal, Error.Message carries the server's internal text with a
                // "[SERVER] " prefix, and Mensagem.Texto holds the text meant for the user.
                Assert.Equal("[SERVER] " + recusado.Mensagem.Interno, recusado.Error.Message);
            }
            finally
            {
                // Sessao.Secret is shared by every test, so the finally block puts Nucleo.Segredo
                // back.
                Sessao.Secret = Nucleo.Segredo;
            }
        }

        [Fact]
        public async Task ServicoDesconhecidoEhFalhaDeComunicacao()
        {
            // Request is called directly with a route the stub does not serve, and an empty body.
            var resposta = await Request.PostAsync<string>(Sessao.Secret, Sessao.Token, "app/servico-desconhecido", new StringContent(string.Empty), Conta.Nenhum);

            Assert.Equal(500, resposta.Codigo);
            // The stub's HTTP 404 comes back as code 500: the status appears as "[404]" in Error
            // and the user gets a general communication message.
            Assert.StartsWith("[404] Serviço 'app/servico-desconhecido'", resposta.Error.Message);
            Assert.StartsWith("Estamos com dificuldades de comunicação", resposta.Mensagem.Texto);
        }

        [Fact]
        public async Task ExcecaoTemUmaSoNovaTentativa()
        {
            // The stub is started only to learn its port, then stopped so a raw listener can take
            // that same port.
            var servidor = Servidor.Iniciar();
            servidor.Parar();
            var escuta = new TcpListener(IPAddress.Loopback, servidor.Porta);
            // ReuseAddress lets the listener bind the port the stub has just released.
            escuta.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            escuta.Start();
            var conexoes = 0;
            // Every connection is accepted and closed at once, so each HTTP attempt ends in an
            // exception rather than a response; the loop runs until the listener is stopped.
            _ = Task.Run(async () =>
            {
                while (true)
                    using (await escuta.AcceptTcpClientAsync())
                        Interlocked.Increment(ref conexoes);
            });
            try
            {
                var resposta = await Mvx.Resolve<IAppService>().TemAtualizacaoAsync(1, 0, 0, 0, Conta.Nenhum);

                Assert.Equal(500, resposta.Codigo);
                Assert.NotNull(resposta.Error);
                // Two connections mean the first attempt plus exactly one retry before the 500 is
                // returned.
                Assert.Equal(2, conexoes);
            }
            finally
            {
                // Stopping the listener frees the port so the stub can be started again for the
                // other tests.
                escuta.Stop();
                servidor.Iniciar();
            }
        }
    }

    /// <summary>
    /// Calls of IAppService: session start, login, station cache, listening time, location and
    /// app-store lookup.
    /// </summary>
    public class AppServiceTests
    {
        [Fact]
        public async Task InicioAbreSessaoComARadioEAvisaVersaoAntiga()
        {
            // Servidor.Iniciar gives the running stub, whose station data the test reads and
            // changes.
            var servidor = Servidor.Iniciar();
            var sessao = await Conta.AbrirSessaoAsync();
            Assert.NotEmpty(sessao.Token);
            Assert.Equal("Estação Aurora", Sessao.Radio.Nome);
            // The song-names URL is the stub's UrlBase joined with the path "aovivo/tocando".
            Assert.Equal(servidor.UrlBase + "aovivo/tocando", Sessao.Radio.StreamingMusicNamesUrl);
            Assert.False(sessao.TemAtualizacao);

            // A server version above the app's makes both the session start and
            // TemAtualizacaoAsync report an update; the finally block restores it because the
            // station data is shared.
            servidor.Estacao.VersaoAtual = "1.0.1.0";
            try
            {
                Assert.True((await Conta.AbrirSessaoAsync()).TemAtualizacao);
                Assert.True((await Mvx.Resolve<IAppService>().TemAtualizacaoAsync(1, 0, 0, 9, Conta.Nenhum)).Detalhe);
            }
            finally
            {
                servidor.Estacao.VersaoAtual = "1.0.0.0";
            }
        }

        [Fact]
        public async Task LoginRecusaSenhaErradaEASessaoGuardadaVoltaComOOuvinte()
        {
            var email = await Conta.CadastrarEEntrarAsync();
            var app = Mvx.Resolve<IAppService>();

            // A wrong password gives 401 and a message, not an exception.
            var recusa = await app.FazerLoginAsync(email, "senha-errada", 0, 0, Conta.Nenhum);
            Assert.Equal(401, recusa.Codigo);
            Assert.Equal("E-mail ou senha inválidos.", recusa.Mensagem.Texto);

            // Starting a session with e-mail and password gives a token that belongs to the
            // listener, so the profile read below succeeds.
            var sessao = await app.IniciarSessaoAsync(1, 0, 0, 0, string.Empty, email, Conta.Senha, 0, 0, Conta.Nenhum);
            Sessao.Token = sessao.Detalhe.Token;
            var ouvinte = (await Mvx.Resolve<IOuvinteService>().ObterAsync(true, Conta.Nenhum)).Detalhe;
            Assert.Equal(email, ouvinte.Email);
            // The profile comes back without the password.
            Assert.Null(ouvinte.Pass);
        }

        [Fact]
        public async Task RadioFicaDezMinutosEmCache()
        {
            var servidor = Servidor.Iniciar();
            await Conta.AbrirSessaoAsync();
            var app = Mvx.Resolve<IAppService>();
            var slogan = servidor.Estacao.Slogan;
            // The slogan changes only on the server, so the old slogan in a reply means it came
            // from the cache.
            servidor.Estacao.Slogan = "Outro slogan";
            try
            {
                // Nine minutes old is inside the ten-minute window, so the cached slogan is
                // returned.
                Conta.MudarCache<Model.Radio>(r => r.UltimaAtualizacao = DateTime.Now.AddMinutes(-9));
                Assert.Equal(slogan, (await app.ObterInfoRadioAsync(Conta.Nenhum)).Detalhe.Slogan);

                // Eleven minutes old is past the window, so the service fetches again and the new
                // slogan appears.
                Conta.MudarCache<Model.Radio>(r => r.UltimaAtualizacao = DateTime.Now.AddMinutes(-11));
                Assert.Equal("Outro slogan", (await app.ObterInfoRadioAsync(Conta.Nenhum)).Detalhe.Slogan);
            }
            finally
            {
                servidor.Estacao.Slogan = slogan;
            }
        }

        [Fact]
        public async Task StreamTocaEAudicaoSomaNoDia()
        {
            await Conta.CadastrarEEntrarAsync();
            var url = (await Mvx.Resolve<IAoVivoService>().ObterUrlStreamAsync(Conta.Nenhum)).Detalhe;
            using (var http = new HttpClient())
            using (var audio = await http.GetStreamAsync(url))
            {
                var bytes = new byte[8192];
                // ReadAsync may return fewer bytes than asked, so the offset grows by n and the
                // space asked for shrinks, e.g. 4096 then 1904 more passes 6000; a 0 would mean
                // the stream ended early.
                for (var lidos = 0; lidos < 6000;)
                {
                    var n = await audio.ReadAsync(bytes, lidos, bytes.Length - lidos);
                    Assert.NotEqual(0, n);
                    lidos += n;
                }
            }

            var app = Mvx.Resolve<IAppService>();
            // Listening time is added up per day: 30 plus 45 gives the 75 read back for today's
            // date.
            Assert.True((await app.ContabilizarAudicaoAsync(30, Conta.Nenhum)).Detalhe);
            await app.ContabilizarAudicaoAsync(45, Conta.Nenhum);
            Assert.Equal(75, (await app.ObterAudicaoAsync(DateTime.Now.Date, Conta.Nenhum)).Detalhe);
        }

        [Fact]
        public async Task LocalizacaoEhDoLugarMaisProximo()
        {
            Nucleo.Iniciar();
            var local = (await Mvx.Resolve<IAppService>().ObterLocalizacaoAsync(-22.91, -47.05, Conta.Nenhum)).Detalhe;

            Assert.Equal(new[] { "Campinas", "SP", "BR", "13015-904" }, new[] { local.Cidade, local.Estado, local.Pais, local.CodigoPostal });
        }

        [Fact]
        public async Task ITunesDaONumeroDoAppPeloBundle()
        {
            Nucleo.Iniciar();
            var app = Mvx.Resolve<IAppService>();

            // A known bundle gives the app's number; an unknown one gives an empty string rather
            // than an error.
            Assert.Equal("1234567890", (await app.PesquisarITunesAsync("com.estacaoaurora.app", Conta.Nenhum)).Detalhe);
            Assert.Equal(string.Empty, (await app.PesquisarITunesAsync("com.outro.app", Conta.Nenhum)).Detalhe);
        }
    }

    /// <summary>
    /// Calls of IOuvinteService and the listener-related calls they rest on: sign-up, activation,
    /// profile cache, edit, social login and password reset.
    /// </summary>
    public class OuvinteServiceTests
    {
        [Fact]
        public async Task CadastroUsaCadaEmailUmaVezEAtivaPeloCodigo()
        {
            var servidor = Servidor.Iniciar();
            var email = await Conta.CadastrarEEntrarAsync();

            // The same e-mail in upper case still counts as taken, so the duplicate check ignores
            // case and answers 400.
            var repetido = await Mvx.Resolve<IOuvinteService>().IncluirAsync(new Ouvinte { Nome = "Outro", Email = email.ToUpperInvariant(), Pass = "outra-senha" }, Conta.Nenhum);
            Assert.Equal(400, repetido.Codigo);
            Assert.Contains("já está cadastrado", repetido.Mensagem.Texto);

            Assert.False((await Proxy.Ouvinte.AtivarAsync("codigo-errado", Conta.Nenhum)).EhSucesso);
            // The real activation code is read from the stub's record; activating it sets Ativo on
            // that same record.
            var cadastro = servidor.Ouvintes.Single(o => o.Email == email);
            Assert.True((await Proxy.Ouvinte.AtivarAsync(cadastro.CodigoAtivacao, Conta.Nenhum)).EhSucesso);
            Assert.True(cadastro.Ativo);
        }

        [Fact]
        public async Task CepPreencheOEnderecoOuTemMensagem()
        {
            await Conta.AbrirSessaoAsync();
            var ceps = Mvx.Resolve<ICepService>();

            var cep = (await ceps.ValidarAsync("01310-100", Conta.Nenhum)).Detalhe;
            Assert.Equal(new[] { "Avenida Paulista", "Bela Vista", "São Paulo", "SP" }, new[] { cep.Endereco, cep.Bairro, cep.Cidade, cep.Estado });
            // A postal code the stub does not know answers 404 with a message for the user.
            var desconhecido = await ceps.ValidarAsync("99999999", Conta.Nenhum);
            Assert.Equal(404, desconhecido.Codigo);
            Assert.NotEmpty(desconhecido.Mensagem.Texto);
        }

        [Fact]
        public async Task PerfilFicaUmDiaEmCache()
        {
            var email = await Conta.CadastrarEEntrarAsync();
            var ouvintes = Mvx.Resolve<IOuvinteService>();
            Assert.Equal("Fulano", (await ouvintes.ObterAsync(false, Conta.Nenhum)).Detalhe.Nome);

            // Changed on the server only, as from another phone.
            await Proxy.Ouvinte.AtualizarAsync(new Ouvinte { Nome = "Beltrano", Email = email }, Conta.Nenhum);
            // Twenty-three hours old is within one day, so the cached name is still returned.
            Conta.MudarCache<Ouvinte>(o => o.DataUltimaSincronizacao = DateTime.Now.AddHours(-23));
            Assert.Equal("Fulano", (await ouvintes.ObterAsync(false, Conta.Nenhum)).Detalhe.Nome);

            // Twenty-five hours old is past one day, so the service fetches again and the new name
            // appears.
            Conta.MudarCache<Ouvinte>(o => o.DataUltimaSincronizacao = DateTime.Now.AddHours(-25));
            Assert.Equal("Beltrano", (await ouvintes.ObterAsync(false, Conta.Nenhum)).Detalhe.Nome);
        }

        [Fact]
        public async Task EdicaoGravaASenhaNovaMasNaoTomaOEmailDeOutro()
        {
            var outro = await Conta.CadastrarEEntrarAsync();
            // The second sign-up leaves the session logged in as the second listener, whose
            // profile the edits below change.
            var email = await Conta.CadastrarEEntrarAsync();
            var ouvintes = Mvx.Resolve<IOuvinteService>();

            // Taking the first listener's e-mail is refused with the duplicate message.
            var recusa = await ouvintes.AtualizarAsync(new Ouvinte { Nome = "Fulano", Email = outro }, Conta.Nenhum);
            Assert.Contains("já está cadastrado", recusa.Mensagem.Texto);

            Assert.True((await ouvintes.AtualizarAsync(new Ouvinte { Nome = "Fulano", Email = email, Pass = "senha-nova" }, Conta.Nenhum)).EhSucesso);
            // Logging in with the new password shows that the update stored it.
            Assert.True((await Mvx.Resolve<IAppService>().FazerLoginAsync(email, "senha-nova", 0, 0, Conta.Nenhum)).EhSucesso);
        }

        [Fact]
        public async Task FacebookLigaAContaPeloEmailEEntra()
        {
            var email = await Conta.CadastrarEEntrarAsync();
            await Conta.AbrirSessaoAsync();
            var app = Mvx.Resolve<IAppService>();
            var facebook = "fb-" + email;
            // Before linking, logging in with this id fails.
            Assert.False((await app.FazerLoginIntegradoAsync(facebook, 0, 0, Conta.Nenhum)).EhSucesso);

            // Linking finds the existing account by its e-mail, after which the id alone logs in.
            var ligacao = await Mvx.Resolve<IOuvinteService>().IncluirFacebookAsync(new Ouvinte { Nome = "Fulano", Email = email, FacebookId = facebook }, Conta.Nenhum);
            Assert.True(ligacao.EhSucesso);
            Sessao.Token = (await app.FazerLoginIntegradoAsync(facebook, 0, 0, Conta.Nenhum)).Detalhe;
            Assert.Equal(email, (await Mvx.Resolve<IOuvinteService>().ObterAsync(true, Conta.Nenhum)).Detalhe.Email);

            // The next start sends the stored Facebook id, with no password.
            Sessao.Token = (await app.IniciarSessaoAsync(1, 0, 0, 0, facebook, email, string.Empty, 0, 0, Conta.Nenhum)).Detalhe.Token;
            // The profile opened by that start holds the linked id.
            Assert.Equal(facebook, (await Mvx.Resolve<IOuvinteService>().ObterAsync(true, Conta.Nenhum)).Detalhe.FacebookId);
        }

        [Fact]
        public async Task RecuperarSenhaTrazOTextoParaMostrar()
        {
            var email = await Conta.CadastrarEEntrarAsync();
            var ouvintes = Mvx.Resolve<IOuvinteService>();

            Assert.Contains(email, (await ouvintes.ResetarSenhaAsync(email, Conta.Nenhum)).Detalhe);
            // An unknown e-mail gets a message to show rather than the reset text.
            Assert.StartsWith("Não encontramos", (await ouvintes.ResetarSenhaAsync("ninguem@exemplo.example", Conta.Nenhum)).Mensagem.Texto);
        }

        [Fact]
        public async Task SessaoAnonimaOuDesconhecidaNaoServeAoOuvinte()
        {
            await Conta.CadastrarEEntrarAsync();
            // Logout opens a new anonymous session.
            Sessao.Token = (await Mvx.Resolve<IAppService>().IniciarSessaoAsync(0, 0, Conta.Nenhum)).Detalhe;
            // An anonymous token is valid but is not a listener, so the profile call answers 401
            // asking the user to sign in.
            var anonima = await Mvx.Resolve<IOuvinteService>().ObterAsync(true, Conta.Nenhum);
            Assert.Equal(401, anonima.Codigo);
            Assert.Equal("Entre com sua conta para continuar.", anonima.Mensagem.Texto);

            // An unknown token answers 401 with a session-expired message, here even for a service
            // that is not tied to a listener.
            Sessao.Token = "token-desconhecido";
            var desconhecida = await Mvx.Resolve<ICampanhaService>().ObterAsync(Conta.Nenhum);
            Assert.Equal(401, desconhecida.Codigo);
            Assert.StartsWith("Sua sessão expirou", desconhecida.Mensagem.Texto);
        }
    }

    /// <summary>
    /// Calls of IMusicaService: requests and ratings, merged with the lists kept on the phone.
    /// </summary>
    public class MusicaServiceTests
    {
        [Fact]
        public async Task PedidosDoServidorSeJuntamAosGuardados()
        {
            var servidor = Servidor.Iniciar();
            await Conta.CadastrarEEntrarAsync();
            // The locally kept list is cleared so requests left by earlier tests do not mix with
            // these.
            new LocalStorageService().ClearList<MusicaPedida>();
            var musicas = Mvx.Resolve<IMusicaService>();

            var desconhecida = await musicas.PedirAsync("Canção Nenhuma", "Ninguém", Conta.Nenhum);
            Assert.StartsWith("Não encontramos a banda ou artista informado.", desconhecida.Mensagem.Texto);

            // The title is stored as typed: it comes back as "luz da manhã" in the list below.
            Assert.True((await musicas.PedirAsync("luz da manhã", "Banda Maré Alta", Conta.Nenhum)).EhSucesso);
            Assert.Single((await musicas.ObterPedidosAsync(0, 20, Conta.Nenhum)).Detalhe);
            await musicas.PedirAsync("Estrada de Terra", "Clara Serena", Conta.Nenhum);
            var pedidos = (await musicas.ObterPedidosAsync(0, 20, Conta.Nenhum)).Detalhe.ToList();

            // The newest request comes first.
            Assert.Equal(new[] { "Estrada de Terra", "luz da manhã" }, pedidos.Select(p => p.Musica));
            // The server gives the cover as a relative path; Substring(1) drops its leading slash
            // before it is joined to UrlBase, as the service does.
            Assert.Equal(servidor.UrlBase + servidor.Musicas[0].AlbumCapaUrl.Substring(1), pedidos[1].AlbumCapaUrl);
        }

        [Fact]
        public async Task AvaliacoesSaoFiltradasPelaNota()
        {
            await Conta.CadastrarEEntrarAsync();
            new LocalStorageService().ClearList<MusicaAvaliada>();
            var musicas = Mvx.Resolve<IMusicaService>();
            var luz = new Musica { Titulo = "Luz da Manhã", Artista = "Banda Maré Alta" };

            // A note outside 1 to 5 is refused with this message.
            Assert.Equal("Escolha uma nota de 1 a 5 estrelas.", (await musicas.AvaliarAsync(luz, 6, Conta.Nenhum)).Mensagem.Texto);
            Assert.True((await musicas.AvaliarAsync(luz, 5, Conta.Nenhum)).EhSucesso);
            await musicas.AvaliarAsync(new Musica { Titulo = "Céu de Agosto", Artista = "Duo Horizonte" }, 3, Conta.Nenhum);

            // Each call returns only the ratings with the note asked for.
            Assert.Equal(new[] { "Luz da Manhã" }, (await musicas.ObterAvaliacoesAsync(5, true, Conta.Nenhum)).Detalhe.Select(m => m.Musica));
            Assert.Equal(new[] { "Céu de Agosto" }, (await musicas.ObterAvaliacoesAsync(3, false, Conta.Nenhum)).Detalhe.Select(m => m.Musica));
        }

        /// <summary>
        /// The server sends the ratings from the newest cached day on; older ones stay cached.
        /// </summary>
        [Fact]
        public async Task AvaliacoesDeOutroDiaContinuamGuardadas()
        {
            var servidor = Servidor.Iniciar();
            await Conta.CadastrarEEntrarAsync();
            new LocalStorageService().ClearList<MusicaAvaliada>();
            var musicas = Mvx.Resolve<IMusicaService>();

            // The stub's clock is set back one day so the first rating is dated yesterday; the
            // finally block restores the clock.
            servidor.Agora = () => DateTime.Now.AddDays(-1);
            try
            {
                await musicas.AvaliarAsync(new Musica { Titulo = "Luz da Manhã", Artista = "Banda Maré Alta" }, 5, Conta.Nenhum);
            }
            finally
            {
                servidor.Agora = () => DateTime.Now;
            }
            await musicas.AvaliarAsync(new Musica { Titulo = "Chão Batido", Artista = "Trio Candeia" }, 5, Conta.Nenhum);

            // The first read fills the cache; the second asks the server only from the newest
            // cached day, yet yesterday's rating is still listed, after the newer one.
            await musicas.ObterAvaliacoesAsync(5, true, Conta.Nenhum);
            Assert.Equal(new[] { "Chão Batido", "Luz da Manhã" }, (await musicas.ObterAvaliacoesAsync(5, true, Conta.Nenhum)).Detalhe.Select(m => m.Musica));
        }
    }

    /// <summary>
    /// IAoVivoService's event that reports each new song of the live playlist.
    /// </summary>
    public class AoVivoServiceTests
    {
        [Fact]
        public async Task MusicaNovaChegaComOsDetalhes()
        {
            var servidor = Servidor.Iniciar();
            await Conta.AbrirSessaoAsync();
            var meiaNoite = DateTime.Today;
            // Freezing the stub's clock at midnight puts the playlist at its first item.
            servidor.Agora = () => meiaNoite;
            var aoVivo = Mvx.Resolve<IAoVivoService>();
            // A BlockingCollection lets the test wait, with a time limit, for events raised on
            // another thread.
            var chegadas = new BlockingCollection<Musica>();
            EventHandler<AoVivoEventArgs> ouvir = (s, e) => chegadas.Add(e.NoAr.Musica);
            aoVivo.MusicaAtualizada += ouvir;
            try
            {
                aoVivo.IniciarStreaming(null);
                Assert.True(chegadas.TryTake(out var primeira, 3000));
                Assert.Equal(servidor.Musicas[0].Letra, primeira.Letra);

                // The playlist moves on past the station's name to its next song.
                servidor.Agora = () => meiaNoite.AddSeconds(servidor.Programacao[0].Segundos + servidor.Programacao[1].Segundos);
                Assert.True(chegadas.TryTake(out var segunda, 7000));
                Assert.Equal(("Estrada de Terra", "Clara Serena"), (segunda.Titulo, segunda.Artista));
                Assert.Equal(servidor.UrlBase + servidor.Musicas[1].AlbumCapaUrl.Substring(1), segunda.AlbumCapaUrl);
            }
            finally
            {
                // Streaming is stopped and the handler removed so later tests get no events from
                // this one.
                aoVivo.PararStreaming();
                aoVivo.MusicaAtualizada -= ouvir;
                servidor.Agora = () => DateTime.Now;
            }
        }
    }

    /// <summary>
    /// ICampanhaService: the campaign list with its page URLs and the view counter.
    /// </summary>
    public class CampanhaServiceTests
    {
        [Fact]
        public async Task CampanhasVemDoServidorEContamVisualizacoes()
        {
            var servidor = Servidor.Iniciar();
            await Conta.AbrirSessaoAsync();
            var campanhas = Mvx.Resolve<ICampanhaService>();

            var verao = (await campanhas.ObterAsync(Conta.Nenhum)).Detalhe.Single(c => c.Id == "verao");
            // The campaign URL points at a stub page, which is fetched to show that it serves the
            // campaign's HTML.
            Assert.Equal(servidor.UrlBase + "campanhas/verao", verao.Url);
            using (var http = new HttpClient())
                Assert.Contains("<h1>Verão Aurora</h1>", await http.GetStringAsync(verao.Url));

            // GetValueOrDefault gives 0 for a campaign never viewed, so the check for one more
            // holds on a first run too.
            var vistas = servidor.Visualizacoes.GetValueOrDefault("verao");
            Assert.True((await campanhas.ContabilizarVisualizacaoAsync("verao", Conta.Nenhum)).EhSucesso);
            Assert.Equal(vistas + 1, servidor.Visualizacoes["verao"]);
            // An unknown campaign is answered with a message rather than counted.
            Assert.NotEmpty((await campanhas.ContabilizarVisualizacaoAsync("nenhuma", Conta.Nenhum)).Mensagem.Texto);
        }
    }
}
