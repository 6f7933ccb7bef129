/*
 * Requests a password reset for an e-mail address. ExecutarEnviar checks the address format
 * locally, calls the listener service and shows the server's text in a fixed panel. The panel's
 * cancel action also navigates back.
 */
using System;
using System.Text.RegularExpressions;
using MvvmCross.Core.ViewModels;
using Radio.App.Plugins.Analytics;
using MvvmCross.Platform;
using Radio.App.Services;
using System.Runtime.Serialization;

namespace Radio.App.ViewModels
{
    [DataContract]
    public class RecuperarSenhaViewModel : SimpleViewModel
    {
        public RecuperarSenhaViewModel()
        {
			
        }

        private String _email;

        [DataMember]
        public String Email
        {
            get { return _email; }
            set { SetProperty(ref _email, value); }
        }

        private MvxCommand _enviarCommand;

        public MvxCommand Enviar
        {
            get
            {
                _enviarCommand = _enviarCommand ?? new MvxCommand(ExecutarEnviar);
                return _enviarCommand;
            }
        }

        public override void Start()
        {
            base.Start();
            Mvx.Resolve<IAnalyticsService>().SendView("APP/ESQUECI-SENHA");
        }

        /// <summary>
        /// It is async void and runs fire-and-forget from the Enviar command, so exceptions are
        /// caught inside it and do not reach the caller.
        /// </summary>
        protected virtual async void ExecutarEnviar()
        {
            ProgressoVisivel = true;
            try
            {
                // Verifica email preenchido e válido
                if (String.IsNullOrEmpty(Email) || !Regex.IsMatch(Email, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
                {
                    // The pattern is anchored with \A and \Z and matched case-insensitively, so
                    // the whole address must fit it; returning here still runs finally, which
                    // hides the progress indicator.
                    ExibirPainelDispensavel("Verifique o e-mail informado.");
                    return;
                }

                var resposta = await Mvx.Resolve<IOuvinteService>().ResetarSenhaAsync(
                    Email,
                    TaskToken
                );
					
                // A response that arrives after cancellation is ignored.
                if (!TaskToken.IsCancellationRequested)
                {
                    if (resposta.EhSucesso)
                    {
                        // Success shows Detalhe as text; a failure with no Mensagem shows nothing
                        // at all.
                        ExibirPainelFixo(resposta.Detalhe);
                    }
                    else
                    {
                        if (resposta.Mensagem != null)
                        {
                            ExibirPainelFixo(resposta.Mensagem.Texto);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Mvx.Resolve<IAnalyticsService>().SendException("ESQUECI-SENHA-EXECUTAR-ENVIAR", ex);
			
                ExibirMensagemAmigavelErroNoApp();
            }
            finally
            {
                ProgressoVisivel = false;
            }
        }

        protected override void ExecutarPainelBotaoCancelar()
        {
            // Base handling runs first and then the screen closes, so cancelling a panel here also
            // returns to the previous screen.
            base.ExecutarPainelBotaoCancelar();

            ExecutarVoltar();
        }
    }
}
