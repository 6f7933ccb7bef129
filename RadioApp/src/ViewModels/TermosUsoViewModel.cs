/*
 * Sets Texto from the session's radio info when the screen starts, after logging the view to
 * analytics; any exception while reading it goes to analytics and the user sees the app's generic
 * error message.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Radio.App.Plugins.Analytics;
using Radio.App.Services;
using System;
using System.Runtime.Serialization;

namespace Radio.App.ViewModels
{
	/// <summary>
	/// Shows the terms of use text taken from the radio info loaded at startup.
	/// </summary>
	[ DataContract ]
	public class TermosUsoViewModel : SimpleViewModel
	{
		private string _texto;

		public TermosUsoViewModel ()
		{
		}

		[ DataMember ]
		public string Texto {
			get { return _texto; }
			set { SetProperty (ref _texto, value); }
		}

		public override void Start ()
		{
			base.Start ();

			Mvx.Resolve<IAnalyticsService> ().SendView ("APP/TERMOS-USO");

			try {

				// Sessao.Radio is assigned by InitViewModel only after a successful session start.
				Texto = Sessao.Radio.TermosUso;

			} catch (System.Exception ex) {
				Mvx.Resolve<IAnalyticsService> ().SendException ("TERMOS-USO-VIEW-START", ex, true);

				ExibirMensagemAmigavelErroNoApp ();
			}
		}
	}
}
