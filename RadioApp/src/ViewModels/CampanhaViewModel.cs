/*
 * Lists the campaigns returned by the campaign service and opens the landing screen for the one
 * the user picks. Start records the screen view and loads the list. RecarregarCampanhas fetches,
 * fills Campanhas and shows failures in a dismissible panel. Both commands lead to
 * ExecutarVerCampanha, which packs the selected campaign into one pipe-separated string for
 * LandingViewModel.Init to split.
 */
using System;
using Radio.App.Model;
using System.Runtime.Serialization;
using Radio.App.Plugins.Analytics;
using MvvmCross.Platform;
using System.Collections.ObjectModel;
using Radio.App.Services;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;

namespace Radio.App.ViewModels
{
    [DataContract]
    public class CampanhaViewModel : SimpleViewModel
    {
        public CampanhaViewModel()
        {

        }
        private ObservableCollection<Campanha> _campanhas = new ObservableCollection<Campanha>();

        [DataMember]
        public ObservableCollection<Campanha> Campanhas
        {
            get { return _campanhas; }
            set { SetProperty(ref _campanhas, value); }
        }

        private Campanha _campanhaSelecionada;

        [DataMember]
        public Campanha CampanhaSelecionada
        {
            get { return _campanhaSelecionada; }
            set { SetProperty(ref _campanhaSelecionada, value); }
        }

        private MvxCommand _verCampanhaCommand;

        public MvxCommand VerDetalheCampanha
        {
            get
            {
                // Created once and cached, so the view always binds the same command instance.
                _verCampanhaCommand = _verCampanhaCommand ?? new MvxCommand(ExecutarVerCampanha);
                return _verCampanhaCommand;
            }
        }

        private MvxCommand<Campanha> _verCampanhaCommandEx;

        public MvxCommand<Campanha> VerDetalheCampanhaEx
        {
            get
            {
                // Takes the tapped campaign as the command parameter, unlike VerDetalheCampanha,
                // which relies on CampanhaSelecionada already being set.
                _verCampanhaCommandEx = _verCampanhaCommandEx ?? new MvxCommand<Campanha>(ExecutarVerCampanha);
                return _verCampanhaCommandEx;
            }
        }

        public override async void Start()
        {
            base.Start();
            Mvx.Resolve<IAnalyticsService>().SendView("APP/CAMPANHA");
            
            await RecarregarCampanhas();
        }

        public async Task RecarregarCampanhas()
        {
            // ProgressoVisivel doubles as a busy flag: a reload started while another is running
            // returns at once.
            if (ProgressoVisivel)
                return;

            ProgressoVisivel = true;

            try
            {
                // A new collection replaces the old one, so the list empties at once; bindings see
                // a property change, then per-item additions on the new instance.
                Campanhas = new ObservableCollection<Campanha>();

                var resposta = await Mvx.Resolve<ICampanhaService>().ObterAsync(TaskToken);
                // A success with a null Detalhe falls through and leaves the list empty; a failure
                // is handled whatever Detalhe holds.
                if (resposta != null && (resposta.Detalhe != null || !resposta.EhSucesso))
                {
                    // Results that arrive after this screen's token was cancelled are dropped
                    // without touching the UI.
                    if (!TaskToken.IsCancellationRequested)
                    {
                        if (resposta.EhSucesso)
                        {
                            foreach (var campanha in resposta.Detalhe)
                            {	
                                Campanhas.Add(campanha);
                            }
                        }
                        else
                        {
                            ExibirPainelDispensavel(resposta.Mensagem.Texto);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Mvx.Resolve<IAnalyticsService>().SendException("CAMPANHA-VIEW-START", ex);			
                ExibirMensagemAmigavelErroNoApp();
            }
            finally
            {
                ProgressoVisivel = false;
            }
        }

        void ExecutarVerCampanha(Campanha campanha)
        {
            CampanhaSelecionada = campanha;

            ExecutarVerCampanha();
        }

        void ExecutarVerCampanha()
        {
            try
            {
                if (CampanhaSelecionada != null)
                {
                    // A selected campaign without a Url is ignored with no message; only a missing
                    // selection shows one.
                    if (!String.IsNullOrWhiteSpace(CampanhaSelecionada.Url))
                    {
                        // Example: Id 7, Titulo Promo and Url u give 7|Promo|u, which
                        // LandingViewModel.Init splits back into three fields.
                        String argumento = CampanhaSelecionada.Id + "|" + CampanhaSelecionada.Titulo + "|" + CampanhaSelecionada.Url;
                        ShowViewModel<LandingViewModel>(new
                            {
                                parametro = argumento
                            });
                    }
                }
                else
                {
                    ExibirPainelDispensavel("Selecione uma notificação para continuar.");
                }
            }
            catch (System.Exception ex)
            {
                Mvx.Resolve<IAnalyticsService>().SendException("CAMPANHA-VIEW-EXECUTAR-VER-CAMPANHA", ex);			
                ExibirMensagemAmigavelErroNoApp();
            }
        }
    }
}
