/*
 * Shows a campaign's landing page. Init receives the pipe-separated string built by
 * CampanhaViewModel and splits it into campaign id, title and destination. Start then records the
 * screen view and counts a visit for that campaign id. RegistrarUrl and RegistrarErroUrl log load
 * outcomes as analytics events.
 */
using System;
using MvvmCross.Core.ViewModels;
using Radio.App.Plugins.Analytics;
using MvvmCross.Platform;
using Radio.App.Services;
using System.Runtime.Serialization;

namespace Radio.App.ViewModels
{
    [DataContract]
    public class LandingViewModel : SimpleViewModel
    {
        public LandingViewModel()
        {
		
        }

        private String _titulo;

        [DataMember]
        public String Titulo
        {
            get { return _titulo; }
            set { SetProperty(ref _titulo, value); }
        }

        private String _idCampanha;

        [DataMember]
        public String IdCampanha
        {
            get { return _idCampanha; }
            set { SetProperty(ref _idCampanha, value); }
        }

        private String _urlDestino;

        [DataMember]
        public String UrlDestino
        {
            get { return _urlDestino; }
            set { SetProperty(ref _urlDestino, value); }
        }

        public void Init(String parametro)
        {
            try
            {
                if (!String.IsNullOrEmpty(parametro))
                {
                    // Example: 7|Promo|u yields three parts; with fewer than three, all three
                    // fields stay null.
                    String[] dados = parametro.Split("|".ToCharArray());
                    if (dados.Length > 2)
                    {
                        // The fields are written directly, bypassing SetProperty, so no change
                        // notification fires.
                        _idCampanha = dados[0];
                        _titulo = dados[1];
                        _urlDestino = dados[2];
                    }
                }
            }
            catch (System.Exception ex)
            {
                Mvx.Resolve<IAnalyticsService>().SendException("LANDING-VIEW-INIT", ex);

                ExibirMensagemAmigavelErroNoApp();
            }
        }

        public void RegistrarUrl(String url)
        {
            // Uses the same event name as RegistrarErroUrl; the third argument is SUCESSO here and
            // the error text there.
            Mvx.Resolve<IAnalyticsService>().SendEvent("LANDING-PAGE", url, "SUCESSO", 0);
        }

        public void RegistrarErroUrl(String url, String erro)
        {
            Mvx.Resolve<IAnalyticsService>().SendEvent("LANDING-PAGE", url, erro, 0);
        }

        public override async void Start()
        {
            Mvx.Resolve<IAnalyticsService>().SendView("APP/LANDING-PAGE");

            // IdCampanha is null if Init could not parse its argument, and the id is passed to the
            // service as it is.
            await Mvx.Resolve<ICampanhaService>().ContabilizarVisualizacaoAsync(IdCampanha, TaskToken);
        }
    }
}
