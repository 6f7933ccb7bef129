/*
 * Drives the listener's account screens through Telefone, a scripted phone. Its Fazer runs
 * commands such as "tap", "type", "check", "back", "url" and "item", and returns the screen it
 * ends on as text that starts with "== ViewName" and quotes each widget's text. After the steps,
 * the tests read the object returned by Servidor.Iniciar (its Ouvintes, Sessoes and Audicoes) to
 * check what the app sent. Conta prepares a signed-up listener and its password.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Sistema;
using Radio.App.Model;
using Radio.App.ViewModels;
using Xunit;

namespace Radio.App.Tests
{
    /// <summary>
    /// The listener's account on the phone: log in by e-mail or Facebook, sign up, profile,
    /// its edit and logout, password recovery.
    /// </summary>
    public class ContaTests
    {
        /// <summary>
        /// With capitals, as a phone's keyboard often types them.
        /// </summary>
        private static string NovoEmail()
        {
            // Eight hex digits of a new GUID make each address unique. This matters because the
            // server refuses an e-mail it already has, and it compares e-mails ignoring case.
            return "Fone-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@Exemplo.example";
        }

        /// <summary>
        /// Empty fields are listed, a wrong password has the server's message, and the right one
        /// opens the screen that was asked for; the next start sends the stored login again.
        /// </summary>
        [Fact]
        public async Task LoginPorEmailAbreATelaPedidaEVoltaNoProximoInicio()
        {
            var servidor = Servidor.Iniciar();
            var email = await Conta.CadastrarEEntrarAsync();
            // The device id is tied to this test's e-mail, so the sessions counted at the end come
            // only from these two phone starts.
            var dispositivo = new Dictionary<string, string> { { "RADIO_DEVICE_ID", "login-" + email } };
            string pasta;
            using (var telefone = new Telefone(ajustes: dispositivo))
            {
                // The folder is kept so that the second Telefone starts from the same stored data,
                // login included.
                pasta = telefone.Pasta;
                telefone.Fazer("tap menuButton");
                Assert.StartsWith("== LoginView", telefone.Fazer("tap pedidosMusicaButton"));
                // Both missing fields are reported in one panel, joined by " / ".
                Assert.Contains("textoMensagemTextView \"- Informe seu e-mail / - Informe sua senha de acesso\"", telefone.Fazer("tap entrarButton"));

                telefone.Fazer("tap cancelarPainelButton", "type usuarioEditText " + email, "type senhaEditText errada");
                Assert.Contains("textoMensagemTextView \"E-mail ou senha inválidos.\"", telefone.Fazer("tap entrarButton"));

                telefone.Fazer("tap cancelarPainelButton", "type senhaEditText " + Conta.Senha);
                // After a good login the app goes on to the screen that was asked for before
                // login, and back then returns to MainView instead of LoginView.
                Assert.StartsWith("== PedidosMusicaView", telefone.Fazer("tap entrarButton"));
                Assert.StartsWith("== MainView", telefone.Fazer("back"));
            }

            using (new Telefone(pasta, dispositivo))
                Assert.Equal(2, servidor.Sessoes.Values.Count(s => s.Dispositivo == dispositivo["RADIO_DEVICE_ID"] && s.Ouvinte?.Email == email));
        }

        /// <summary>
        /// Facebook's page gives the token; the listener is linked on the server, logged in, and
        /// the profile opens; sharing then posts on Facebook.
        /// </summary>
        [Fact]
        public void LoginPeloFacebookLigaOOuvinteEPublica()
        {
            var servidor = Servidor.Iniciar();
            using (var telefone = new Telefone())
            {
                telefone.Fazer("tap menuButton", "tap meuPerfilButton");
                Assert.StartsWith("== FBWebViewAuthActivity", telefone.Fazer("tap facebookButton"));
                // The access token comes in the URL fragment. The test expects the server
                // afterwards to hold a listener with FacebookId "100001" and the profile to show
                // "Fulana de Tal".
                var tela = telefone.Fazer("url https://www.facebook.com/connect/login_success.html#access_token=EAAB-fulana-token&expires_in=5183");
                Assert.StartsWith("== PerfilView", tela);
                Assert.Contains("nomeTextView \"Fulana de Tal\"", tela);
                Assert.Contains(servidor.Ouvintes, o => o.FacebookId == "100001");

                PlayerTests.NoAr("Clara Serena - Estrada de Terra", () =>
                {
                    telefone.Fazer("back", "tap iniciarButton");
                    telefone.EsperarAte("TextView tituloTextView \"Estrada de Terra\"");
                    telefone.Fazer("tap noArShareButton");
                    // The post is made under the same Facebook id. It names the song and artist
                    // shown on air, and the station name as a hashtag.
                    Assert.Contains("-- facebook: 100001: CURTINDO Estrada de Terra - Clara Serena #Estação Aurora", telefone.Fazer("item popup 2"));
                });
            }
        }

        [Fact]
        public void LoginPeloFacebookRecusadoNaoEntra()
        {
            using (var telefone = new Telefone())
            {
                telefone.Fazer("tap menuButton", "tap meuPerfilButton", "tap facebookButton");
                // This URL carries an error in its query and no token, so the app stays on
                // LoginView and shows its own message.
                var tela = telefone.Fazer("url https://www.facebook.com/connect/login_success.html?error=access_denied&error_reason=user_denied");
                Assert.StartsWith("== LoginView", tela);
                Assert.Contains("\"Não foi possível concluir o login com o Facebook.\"", tela);
            }
        }

        /// <summary>
        /// Every failing rule is listed; the postal code fills the address, and after two misses
        /// the address is typed by hand; saving signs the listener up and logs in.
        /// </summary>
        [Fact]
        public void CadastroValidaBuscaOCepECadastra()
        {
            var servidor = Servidor.Iniciar();
            var email = NovoEmail();
            using (var telefone = new Telefone())
            {
                telefone.Fazer("tap menuButton", "tap meuPerfilButton");
                Assert.StartsWith("== CadastroView", telefone.Fazer("tap cadastrarButton"));
                // All three failed rules come back in one message, in the order of the form.
                Assert.Contains("textoMensagemTextView \"- Informe seu Nome Completo; / - Informe seu E-mail; / - Informe uma Senha com 6 caracteres ou mais;\"",
                    telefone.Fazer("tap salvarButton"));

                // The server strips non-digits from the code and looks for an exact match in its
                // postal code data. This code is in that data, so the street and city are filled
                // in.
                telefone.Fazer("tap cancelarPainelButton", "type cepEditText 01310100");
                var tela = telefone.Fazer("tap validarCepButton");
                Assert.Contains("EditText enderecoEditText \"Avenida Paulista\"", tela);
                Assert.Contains("EditText cidadeEditText \"São Paulo\"", tela);

                telefone.Fazer("type cepEditText 99999999");
                Assert.Contains("\"Não encontramos um Cep com os números informados.", telefone.Fazer("tap validarCepButton"));
                // The first unknown code gives the not-found message. Asking again after closing
                // the panel gives the request to type the address by hand.
                Assert.Contains("\"Por favor, preencha manualmente seu endereço", telefone.Fazer("tap cancelarPainelButton", "tap validarCepButton"));

                telefone.Fazer("tap cancelarPainelButton", "type nomeEditText Ciclana Souza", "type emailEditText " + email,
                    "type senhaEditText segredo1", "type confirmacaoSenhaEditText segredo1", "check femininoRadioButton");
                // The server names the address that was sent, trimmed but with its capitals, so
                // the whole typed e-mail appears in the message.
                Assert.Contains("\"Cadastro realizado! Enviamos para " + email, telefone.Fazer("tap salvarButton"));
                // The server creates e-mail sign-ups inactive, with an activation code, so the app
                // returns to LoginView.
                Assert.StartsWith("== LoginView", telefone.Fazer("tap cancelarPainelButton"));
            }

            var cadastro = servidor.Ouvintes.Single(o => o.Email == email);
            // The server removes the password from the stored profile and keeps it in Senha. The
            // other fields are kept as the app sent them, and the radio button gives SexoFeminino
            // true.
            Assert.Equal(("Ciclana Souza", "segredo1", true), ((string)cadastro.Dados["Nome"], cadastro.Senha, (bool)cadastro.Dados["SexoFeminino"]));
        }

        /// <summary>
        /// The profile shows the listener, today's listening and sends the push tags; its edit
        /// checks the current password and saves on the server; logout opens a new anonymous
        /// session and goes to login.
        /// </summary>
        [Fact]
        public async Task PerfilMostraEditaESai()
        {
            var servidor = Servidor.Iniciar();
            var email = await Conta.CadastrarEEntrarAsync();
            var ouvinte = servidor.Ouvintes.Single(o => o.Email == email);
            ouvinte.Dados["SexoMasculino"] = true;
            ouvinte.Dados["AceitaNewsletter"] = false;
            ouvinte.Dados["AceitaEmailsPromocionais"] = true;
            // The birthday is twenty years ago plus one day, so the 20th birthday is tomorrow. The
            // listener is 19, which falls in the 16-25 band expected below.
            ouvinte.Dados["DataNascimento"] = DateTime.Today.AddYears(-20).AddDays(1).ToString("s");
            // 3725 seconds is 62 minutes and 5 seconds. The screen shows "62m05s", with the
            // minutes not carried into hours.
            servidor.Audicoes[(ouvinte.Id, DateTime.Today)] = 3725;

            using (var telefone = new Telefone())
            {
                var tela = Conta.EntrarPeloMenu(telefone, email, "meuPerfilButton");
                Assert.Contains("emailTextView \"" + email + "\"", tela);
                Assert.Contains("telefoneTextView \"-\"", tela);
                Assert.Contains("totalAudicaoTextView \"62m05s de programação\"", tela);
                Assert.Contains("faixa-etaria=16-25", tela);
                Assert.Contains("sexo=masculino", tela);

                // A listener with no phone saves the edit with the phone left empty.
                telefone.Fazer("tap editarButton", "type nomeEditText Fulano Editado");
                Assert.Contains("\"- Digite a Senha atual para continuar;\"", telefone.Fazer("tap salvarButton"));
                telefone.Fazer("tap cancelarPainelButton", "type senhaAtualEditText outra");
                // The reply for a wrong current password differs from the reply when the field is
                // empty, so each rule is checked on its own.
                Assert.Contains("\"- Senha atual inválida;\"", telefone.Fazer("tap salvarButton"));
                telefone.Fazer("tap cancelarPainelButton", "type senhaAtualEditText " + Conta.Senha);
                tela = telefone.Fazer("tap salvarButton");
                Assert.Contains("nomeTextView \"Fulano Editado\"", tela);
                Assert.Contains("telefoneTextView \"-\"", tela);
                // The server replaces the whole stored profile with what the app sends.
                // AceitaNewsletter still being false shows that the app sent back the fields the
                // edit did not touch.
                Assert.Equal(("Fulano Editado", false), ((string)ouvinte.Dados["Nome"], (bool)ouvinte.Dados["AceitaNewsletter"]));

                var sessoes = servidor.Sessoes.Count;
                Assert.StartsWith("== LoginView", telefone.Fazer("tap logoutButton"));
                // Logout adds exactly one session on the server, the new anonymous one, before
                // LoginView opens.
                Assert.Equal(sessoes + 1, servidor.Sessoes.Count);
                telefone.Fazer("back", "tap menuButton");
                // After logout the profile asks for login again.
                Assert.StartsWith("== LoginView", telefone.Fazer("tap meuPerfilButton"));
            }

            // A listening-time call that answers null (the screen was left) keeps the placeholder;
            // on the phone's main thread an exception would stop the app.
            Sessao.Ouvinte = new Ouvinte { Nome = "Fulano" };
            var perfil = new PerfilViewModel();
            perfil.CancelarTarefaEmExecucao();
            // Errors are counted before and after Start, so the check holds whatever earlier tests
            // left in Sistema.Erros.
            var erros = Sistema.Erros.Count;
            var laco = new LacoPrincipal();
            laco.Executar(perfil.Start);
            laco.EsperarOcioso();
            Assert.Equal(erros, Sistema.Erros.Count);
            Assert.Equal("00m00s de programação", perfil.TotalAudicao);
        }

        [Fact]
        public async Task RecuperarSenhaMostraARespostaEVolta()
        {
            var email = await Conta.CadastrarEEntrarAsync();
            using (var telefone = new Telefone())
            {
                telefone.Fazer("tap menuButton", "tap meuPerfilButton", "tap recuperarSenhaButton", "type emailEditText fulano@");
                // This message differs from the server's reply for an unknown e-mail.
                Assert.Contains("\"Verifique o e-mail informado.\"", telefone.Fazer("tap enviarButton"));
                Assert.StartsWith("== LoginView", telefone.Fazer("tap cancelarPainelButton"));

                telefone.Fazer("tap recuperarSenhaButton", "type emailEditText " + email);
                // Closing the message goes back to LoginView, which is where the next request
                // starts from.
                Assert.Contains("\"Enviamos para " + email + " as instruções para criar uma nova senha.\"", telefone.Fazer("tap enviarButton"));
                Assert.StartsWith("== LoginView", telefone.Fazer("tap cancelarPainelButton"));

                telefone.Fazer("tap recuperarSenhaButton", "type emailEditText " + email.ToUpperInvariant());
                // The upper-cased address still finds the account because the server compares
                // e-mails ignoring case. The reply names the stored address, not the one typed.
                Assert.Contains("\"Enviamos para " + email + " as instruções para criar uma nova senha.\"", telefone.Fazer("tap enviarButton"));
            }
        }
    }
}
