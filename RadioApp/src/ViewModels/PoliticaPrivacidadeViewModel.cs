/*
 * Shows the privacy policy text held by the current radio in Sessao, after base startup and after
 * recording the screen view in analytics.
 */
using System.Runtime.Serialization;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Radio.App.Plugins.Analytics;

namespace Radio.App.ViewModels
{
	[DataContract]
	public class PoliticaPrivacidadeViewModel : SimpleViewModel
	{
		private string _texto;

		[DataMember]
		public string Texto
		{
			get { return _texto; }
			set { SetProperty(ref _texto, value); }
		}

		public override void Start()
		{
			base.Start();


			Mvx.Resolve<IAnalyticsService>().SendView("APP/POLITICA-PRIVACIDADE");
            Texto = Sessao.Radio.PoliticaPrivacidade;
        }
    }
}
