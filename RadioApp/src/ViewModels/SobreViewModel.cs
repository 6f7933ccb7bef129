/*
 * Backs the about screen: Versao and TemaUrl are serialized properties that raise change
 * notifications, and Start only reports the APP/SOBRE view to analytics.
 */
using MvvmCross.Platform;
using Radio.App.Plugins.Analytics;
using Radio.App.Services;
using System.Runtime.Serialization;

namespace Radio.App.ViewModels
{
	[ DataContract ]
	public class SobreViewModel : SimpleViewModel
	{
		private string _versao;
		private string _temaUrl;

		public SobreViewModel ()
		{
		}

		[ DataMember ]
		public string Versao {
			get { return _versao; }
			set { SetProperty (ref _versao, value); }
		}

		[ DataMember ]
		public string TemaUrl {
			get { return _temaUrl; }
			set { SetProperty (ref _temaUrl, value); }
		}

		public override void Start ()
		{
			Mvx.Resolve<IAnalyticsService> ().SendView ("APP/SOBRE");
		}
	}
}
