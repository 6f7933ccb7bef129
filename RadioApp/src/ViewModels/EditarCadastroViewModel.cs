/*
 * Edits the signed-in listener's registration. Start copies the session listener into a fresh
 * Ouvinte, so edits leave Sessao untouched until the server accepts them. ExecutarSalvar runs the
 * inherited validation and adds the current-password checks. Only then does it call the listener
 * service, whose success updates the session and navigates back.
 */
using MvvmCross.Core.ViewModels;
using Radio.App.Plugins.Analytics;
using MvvmCross.Platform;
using System;
using Radio.App.Services;
using System.Runtime.Serialization;

namespace Radio.App.ViewModels
{
    [DataContract]
    public class EditarCadastroViewModel : CadastroViewModel
    {
        public EditarCadastroViewModel()
        {
			
        }

        private String _senhaAtual;

        [DataMember]
        public String SenhaAtual
        {
            get { return _senhaAtual; }
            set { SetProperty(ref _senhaAtual, value); }
        }

        public override void Start()
        {
            // Requires a listener in Sessao; with none, the first copy below throws
            // NullReferenceException.
            PreenchimentoEnderecoRequerido = true;
            // Copying field by field instead of sharing the reference keeps unsaved edits out of
            // the cached session object; Pass is not copied.
            Ouvinte = new Model.Ouvinte();
            Ouvinte.AceitaEmailsPromocionais = Sessao.Ouvinte.AceitaEmailsPromocionais;
            Ouvinte.AceitaNewsletter = Sessao.Ouvinte.AceitaNewsletter;
            Ouvinte.Apelido = Sessao.Ouvinte.Apelido;
            Ouvinte.Bairro = Sessao.Ouvinte.Bairro;
            Ouvinte.Cep = Sessao.Ouvinte.Cep;
            Ouvinte.Cidade = Sessao.Ouvinte.Cidade;
            Ouvinte.DataNascimento = Sessao.Ouvinte.DataNascimento;
            Ouvinte.Documento = Sessao.Ouvinte.Documento;
            Ouvinte.Email = Sessao.Ouvinte.Email;
            Ouvinte.Endereco = Sessao.Ouvinte.Endereco;
            Ouvinte.EnderecoComplemento = Sessao.Ouvinte.EnderecoComplemento;
            Ouvinte.EnderecoNumero = Sessao.Ouvinte.EnderecoNumero;
            Ouvinte.Estado = Sessao.Ouvinte.Estado;
            Ouvinte.FacebookId = Sessao.Ouvinte.FacebookId;
            Ouvinte.Nome = Sessao.Ouvinte.Nome;
            Ouvinte.Pais = Sessao.Ouvinte.Pais;
            Ouvinte.SexoFeminino = Sessao.Ouvinte.SexoFeminino;
            Ouvinte.SexoMasculino = Sessao.Ouvinte.SexoMasculino;
            Ouvinte.Telefone = Sessao.Ouvinte.Telefone;

            CepValidado = !String.IsNullOrEmpty(Ouvinte.Cep);

            Mvx.Resolve<IAnalyticsService>().SendView("APP/EDITAR-CADASTRO");
        }

        protected override async void ExecutarSalvar()
        {
            ProgressoVisivel = true;
			
            try
            {
                // The password checks below append to TextoMensagem after the inherited
                // validation, separating entries with CRLF, and any failure forces
                // mensagensValidas to false.
                Boolean mensagensValidas = DadosValidos(true);

                // An empty and a wrong current password are exclusive cases; the comparison
                // against the password saved in Sessao is exact and case-sensitive.
                if (String.IsNullOrEmpty(SenhaAtual))
                {
                    if (!String.IsNullOrEmpty(TextoMensagem) && TextoMensagem.Length > 0)
                    {
                        TextoMensagem = TextoMensagem + "\r\n";
                    }
                    TextoMensagem = TextoMensagem + "- Digite a Senha atual para continuar;";
                    mensagensValidas = false;
                }
                else if (SenhaAtual != Sessao.Senha)
                {
                    if (!String.IsNullOrEmpty(TextoMensagem) && TextoMensagem.Length > 0)
                    {
                        TextoMensagem = TextoMensagem + "\r\n";
                    }
                    TextoMensagem = TextoMensagem + "- Senha atual inválida;";
                    mensagensValidas = false;
                }

                if (mensagensValidas)
                {
                    // se nao digitar nada em "Nova senha" continua utilizando a senha atual.
                    Ouvinte.Pass = String.IsNullOrWhiteSpace(SenhaConfirmacao) ? Sessao.Senha : SenhaConfirmacao;

                    await ExecutarSalvarAtualizacao();
                }
                else
                {
                    // All accumulated messages are shown together in one dismissible panel.
                    ExibirPainelDispensavel(TextoMensagem);
                }
            }
            catch (System.Exception ex)
            {
                Mvx.Resolve<IAnalyticsService>().SendException("EDITAR-CADASTRO-VIEW-EXECUTAR-SALVAR", ex);
			
                ExibirMensagemAmigavelErroNoApp();
            }
            finally
            {
                ProgressoVisivel = false;
            }
        }

        /// <summary>
        /// Called only after validation passes; its exceptions propagate to the catch in
        /// ExecutarSalvar, which logs them and shows the generic error.
        /// </summary>
        private async System.Threading.Tasks.Task ExecutarSalvarAtualizacao()
        {
            // Sends the edited copy, including the Pass chosen above.
            var resposta = await Mvx.Resolve<IOuvinteService>().AtualizarAsync(Ouvinte, TaskToken);
			
            if (!TaskToken.IsCancellationRequested)
            {
                if (resposta.EhSucesso)
                {
                    // Only a successful response replaces the session listener and stored
                    // credentials, so the next edit compares against the new password.
                    Sessao.Ouvinte = Ouvinte;
                    Sessao.Usuario = Ouvinte.Email;
                    Sessao.Senha = Ouvinte.Pass;
					
                    ExecutarVoltar();
                }
                else
                {
                    // A failure keeps the screen open with the server's message and leaves the
                    // session unchanged.
                    ExibirPainelDispensavel(resposta.Mensagem.Texto);
                }
            }
        }
    }
}
