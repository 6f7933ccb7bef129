/*
 * Form for requesting a song on air. The user fills in Musica and Artista, and EnviarPedido checks
 * that both are filled. It then sends them through IMusicaService.PedirAsync and goes back when
 * the service reports success.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using Radio.App.Plugins.Analytics;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using Radio.App.Services;

namespace Radio.App.ViewModels
{
    [DataContract]
    public class NovoPedidoMusicaViewModel : SimpleViewModel
    {
        public NovoPedidoMusicaViewModel()
        {
            _data = DateTime.Now;
        }

        private DateTime _data;
        /// <summary>
        /// Captured once with DateTime.Now when the view model is built. It has no setter and no
        /// DataMember attribute.
        /// </summary>
        public DateTime Data => _data;

        private string _musica;

        [DataMember]
        public string Musica
        {
            get => _musica;
            set => SetProperty(ref _musica, value);
        }

        private string _artista;

        [DataMember]
        public string Artista
        {
            get => _artista;
            set => SetProperty(ref _artista, value);
        }

        private MvxCommand _enviarPedidoCommand;
		public MvxCommand EnviarPedido => _enviarPedidoCommand = _enviarPedidoCommand ?? new MvxCommand(ExecutarEnviarPedido);

        public override void Start()
            => Mvx.Resolve<IAnalyticsService>().SendView("APP/MUSICA-FAZER-PEDIDO");

        private async void ExecutarEnviarPedido()
        {
            ProgressoVisivel = true;
            try
            {
                // Validation messages build up here. When both fields are empty, the two lines are
                // joined with "\r\n". When only Musica is empty, its line appears alone with no
                // leading line break.
                var mensagemValidacao = string.Empty;

                if (string.IsNullOrEmpty(Artista)) mensagemValidacao = "- Informe o nome da banda ou artísta";
                if (string.IsNullOrEmpty(Musica))
                {
                    if (mensagemValidacao.Length > 0) mensagemValidacao += "\r\n";
                    mensagemValidacao += "- Informe o nome da música";
                }

                if (!string.IsNullOrEmpty(mensagemValidacao))
                {
                    this.ExibirPainelDispensavel(mensagemValidacao, textoCancelar: "ok");
                    // Returning inside the try still runs the finally block, so the progress
                    // indicator is hidden.
                    return;
                }

                var resposta = await Mvx.Resolve<IMusicaService>().PedirAsync(Musica, Artista, TaskToken);
                // A null response ends the call quietly, with no message and no navigation.
                if (resposta == null) return;

                // ExecutarVoltar leaves the form only when the request succeeded; otherwise the
                // service message is shown and the form stays open.
                if (resposta.EhSucesso) ExecutarVoltar();
                else this.ExibirPainelDispensavel(resposta.Mensagem.Texto, textoCancelar: "ok");
            }
            catch (System.Exception ex)
            {
                Mvx.Resolve<IAnalyticsService>().SendException("NOVO-PEDIDO-MUSICA-VIEW-EXECUTAR-ENVIAR-PEDIDO", ex);
                // Any exception is logged and then replaced by a generic message, so it is not
                // raised to the command.
                this.ExibirMensagemAmigavelErroNoApp();
            }
            finally
            {
                ProgressoVisivel = false;
            }
        }
    }
}
