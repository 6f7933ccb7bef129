/*
 * Checks the form view models directly, without a phone: each test fills some fields, runs the
 * save or send command, and compares TextoMensagem with the expected rules. Failed rules are
 * listed together in a fixed order and joined by "\r\n". The register and edit forms end each line
 * with ";", while the login and song-request forms do not. The core must be started before any
 * view model is created.
 */
using Radio.App.Model;
using Radio.App.ViewModels;
using Xunit;

namespace Radio.App.Tests
{
    /// <summary>
    /// The rules of the form screens that are checked before anything is sent to the server.
    /// </summary>
    public class FormulariosTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this runs every time; Nucleo.Iniciar
        /// returns at once after the first call.
        /// </summary>
        public FormulariosTests()
        {
            Nucleo.Iniciar();
        }

        [Fact]
        public void CadastroListaCadaRegraQueFalha()
        {
            var cadastro = new CadastroViewModel();
            cadastro.Ouvinte.Telefone = "1199";
            cadastro.Ouvinte.Email = "fulano@";
            cadastro.Ouvinte.Pass = "12345";

            // Four rules fail, and the message lists them in the order name, phone, e-mail,
            // password.
            cadastro.Salvar.Execute(null);

            Assert.Equal("- Informe seu Nome Completo;\r\n- Número de Telefone inválido (não esqueça o DDD);\r\n"
                + "- Endereço de E-mail inválido;\r\n- Informe uma Senha com 6 caracteres ou mais;", cadastro.TextoMensagem);
            Assert.True(cadastro.PainelMensagemVisivel);
            // The save button stays enabled after a failed check, so the user can correct the
            // fields and try again.
            Assert.True(cadastro.BotaoSalvarHabilitado);
        }

        [Fact]
        public void CadastroPedeEmailSenhaEConfirmacaoIguais()
        {
            var cadastro = new CadastroViewModel();
            cadastro.Ouvinte.Nome = "Fulano";
            cadastro.Ouvinte.Pass = "123456";
            // The name passes, so only the missing e-mail and the differing passwords are listed.
            cadastro.SenhaConfirmacao = "654321";

            cadastro.Salvar.Execute(null);

            Assert.Equal("- Informe seu E-mail;\r\n- A Senha e sua Confirmação devem ser iguais;", cadastro.TextoMensagem);
        }

        [Fact]
        public void EdicaoSoPedeSenhaNovaQuandoDigitadaEConfereASenhaAtual()
        {
            // Sessao.Senha is set before the view model is built, and the typed current password
            // is compared with it.
            Sessao.Senha = "senha-atual";
            var edicao = new EditarCadastroViewModel();
            edicao.Ouvinte = new Ouvinte { Nome = "Fulano", Email = "fulano@exemplo.example" };
            edicao.SenhaAtual = "outra";

            edicao.Salvar.Execute(null);
            Assert.Equal("- Senha atual inválida;", edicao.TextoMensagem);

            // With no current password and only a confirmation typed, the new password counts as
            // being changed: its length rule fails, since Pass is empty, and the current password
            // is asked for.
            edicao.SenhaAtual = null;
            edicao.SenhaConfirmacao = "nova-senha";
            edicao.Salvar.Execute(null);
            Assert.Equal("- Informe uma Senha com 6 caracteres ou mais;\r\n- Digite a Senha atual para continuar;", edicao.TextoMensagem);
        }

        [Fact]
        public void LoginListaOsCamposVazios()
        {
            var login = new LoginViewModel();

            login.FazerLogin.Execute(null);
            // Both empty fields are listed; once the e-mail is filled, only the password line is
            // left.
            Assert.Equal("- Informe seu e-mail\r\n- Informe sua senha de acesso", login.TextoMensagem);

            login.Usuario = "fulano@exemplo.example";
            login.FazerLogin.Execute(null);
            Assert.Equal("- Informe sua senha de acesso", login.TextoMensagem);
        }

        [Fact]
        public void NovoPedidoListaOsCamposVazios()
        {
            var pedido = new NovoPedidoMusicaViewModel();

            pedido.EnviarPedido.Execute(null);
            // Filling the artist removes its line and leaves only the song line.
            Assert.Equal("- Informe o nome da banda ou artísta\r\n- Informe o nome da música", pedido.TextoMensagem);

            pedido.Artista = "Banda";
            pedido.EnviarPedido.Execute(null);
            Assert.Equal("- Informe o nome da música", pedido.TextoMensagem);
        }
    }
}
