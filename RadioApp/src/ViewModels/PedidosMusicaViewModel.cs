/*
 * Paged list of the user's song requests. Start logs the view and loads the first page. Each call
 * to CarregarMaisPedidos fetches page PaginaAtual of 25 items and appends them to Musicas. The
 * page counter moves forward only when items came back. PedirMusica opens the new request form.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Radio.App.Model;
using Radio.App.Plugins.Analytics;
using Radio.App.Services;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;

namespace Radio.App.ViewModels
{
    [DataContract]
    public class PedidosMusicaViewModel : SimpleViewModel
    {
        private ObservableCollection<MusicaPedida> _musicas = new ObservableCollection<MusicaPedida>();

        [DataMember]
        public ObservableCollection<MusicaPedida> Musicas
        {
            get => _musicas;
            set => SetProperty(ref _musicas, value);
        }

        private int _paginaAtual;

        [DataMember]
        public int PaginaAtual
        {
            get => _paginaAtual;
            set => SetProperty(ref _paginaAtual, value);
        }

        /// <summary>
        /// Fixed page size passed to the service on every fetch.
        /// </summary>
        public int Quantidade => 25;

        private MvxCommand _pedirMusicaCommand;
        public MvxCommand PedirMusica => _pedirMusicaCommand = _pedirMusicaCommand ?? new MvxCommand(ExecutarPedirMusica);

        private void ExecutarPedirMusica() => ShowViewModel<NovoPedidoMusicaViewModel>();

        public override async void Start()
        {
            Mvx.Resolve<IAnalyticsService>().SendView("APP/MUSICA-LISTA-PEDIDOS");
            await CarregarMaisPedidos();
        }

        public async Task CarregarMaisPedidos()
        {
            // ProgressoVisivel doubles as a guard against overlapping loads: a call made while a
            // load is running returns at once, so the same page is not fetched twice in parallel.
            if (ProgressoVisivel) return;
            ProgressoVisivel = true;

            try
            {
                // Page 0 starts a new collection, so setting PaginaAtual back to 0 before calling
                // reloads the list from scratch.
                if (PaginaAtual == 0) Musicas = new ObservableCollection<MusicaPedida>();
                var resposta = await Mvx.Resolve<IMusicaService>().ObterPedidosAsync(PaginaAtual, Quantidade, TaskToken);
                if (resposta?.Detalhe == null || TaskToken.IsCancellationRequested) return;

                if (resposta.EhSucesso)
                {
                    // An empty page leaves PaginaAtual unchanged, so the next call asks for the
                    // same page again. Example: after pages 0 and 1 return 25 items each,
                    // PaginaAtual is 2, and it stays 2 while page 2 comes back empty.
                    if (resposta.Detalhe.Count() > 0)
                    {
                        PaginaAtual++;
                        foreach (var musica in resposta.Detalhe) Musicas.Add(musica);
                    }
                }
                else
                {
                    this.ExibirPainelDispensavel(resposta.Mensagem.Texto, textoCancelar: "ok");
                }
            }
            catch (System.Exception ex)
            {
                Mvx.Resolve<IAnalyticsService>().SendException("PEDIDOS-MUSICA-VIEW-CARREGAR-MAIS-PEDIDOS", ex);
                // Errors are logged and shown as a generic message. The finally block then clears
                // the guard so later loads can run.
                this.ExibirMensagemAmigavelErroNoApp();
            }
            finally
            {
                ProgressoVisivel = false;
            }
        }
    }
}
