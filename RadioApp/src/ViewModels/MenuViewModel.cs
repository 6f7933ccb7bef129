/*
 * Backs the app's side menu, where each public command is created on first read and bound to a
 * private handler that opens another page. Most handlers call ReleaseHandlers and then
 * ShowViewModel. The favourite songs, song requests and profile handlers check
 * Sessao.EstaAutenticado. When the user is not signed in, they open LoginViewModel and pass it the
 * MenuItem that was chosen. The contact handler works only on iOS and composes an email through
 * IEmailService. The rating handler reads a store app id from settings and passes it to
 * IStoreService.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using Acr.Settings;
using Radio.App.Model;
using Radio.App.Plugins.Analytics;
using Radio.App.Plugins.Email;
using Radio.App.Plugins.Store;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Radio.App.ViewModels
{
	[DataContract]
    public class MenuViewModel : SimpleViewModel
	{
		private MvxCommand _verPaginaNotificacoesCommand;
		public MvxCommand VerPaginaNotificacoes
		{
			get
            {
                // The ?? keeps one command instance per view model, so repeated reads by a binding
                // return the same object. Every command property in this class follows the same
                // pattern.
                _verPaginaNotificacoesCommand = _verPaginaNotificacoesCommand ?? new MvxCommand(ExecutarVerPaginaNotificacoes);
				return _verPaginaNotificacoesCommand;
			}
		}

		private MvxCommand _avaliarAplicativoCommand;
		public MvxCommand AvaliarAplicativo
		{
			get
			{
				_avaliarAplicativoCommand = _avaliarAplicativoCommand ?? new MvxCommand(ExecutarAvaliarAplicativo);
				return _avaliarAplicativoCommand;
			}
		}

		private MvxCommand _verPaginaFaleConoscoCommand;
		public MvxCommand VerPaginaFaleConosco
		{
			get
			{
				_verPaginaFaleConoscoCommand = _verPaginaFaleConoscoCommand ?? new MvxCommand(ExecutarVerPaginaFaleConosco);
				return _verPaginaFaleConoscoCommand;
			}
		}

		private MvxCommand _verPaginaMeuPerfilCommand;
		public MvxCommand VerPaginaMeuPerfil
		{
			get
			{
				_verPaginaMeuPerfilCommand = _verPaginaMeuPerfilCommand ?? new MvxCommand(ExecutarVerPaginaMeuPerfil);
				return _verPaginaMeuPerfilCommand;
			}
		}

		private MvxCommand _verPaginaMusicasFavoritasCommand;
		public MvxCommand VerPaginaMusicasFavoritas
		{
			get
			{
				_verPaginaMusicasFavoritasCommand = _verPaginaMusicasFavoritasCommand ?? new MvxCommand(ExecutarVerPaginaMusicasFavoritas);
				return _verPaginaMusicasFavoritasCommand;
			}
		}

		private MvxCommand _verPaginaPedidosMusicasCommand;
		public MvxCommand VerPaginaPedidosMusicas
		{
			get
			{
				_verPaginaPedidosMusicasCommand = _verPaginaPedidosMusicasCommand ?? new MvxCommand(ExecutarVerPaginaPedidosMusicas);
				return _verPaginaPedidosMusicasCommand;
			}
		}

		private MvxCommand _verPaginaSobreCommand;
		public MvxCommand VerPaginaSobre
		{
			get
			{
				_verPaginaSobreCommand = _verPaginaSobreCommand ?? new MvxCommand(ExecutarVerPaginaSobre);
				return _verPaginaSobreCommand;
			}
		}

		private MvxCommand _verPaginaTermosUsoCommand;
		public MvxCommand VerPaginaTermosUso
		{
			get
			{
				_verPaginaTermosUsoCommand = _verPaginaTermosUsoCommand ?? new MvxCommand(ExecutarVerPaginaTermosUso);
				return _verPaginaTermosUsoCommand;
			}
		}

		private MvxCommand _verPaginaPoliticaPrivacidadeCommand;
		public MvxCommand VerPaginaPoliticaPrivacidade
		{
			get
			{
				_verPaginaPoliticaPrivacidadeCommand = _verPaginaPoliticaPrivacidadeCommand ?? new MvxCommand(ExecutarVerPaginaPoliticaPrivacidade);
				return _verPaginaPoliticaPrivacidadeCommand;
			}
		}

#pragma warning disable S4487 // Unread "private" fields should be removed
#pragma warning disable S1144 // Unused private types or members should be removed
        /// <summary>
        /// These handlers are private and are reached only through the delegates given to the
        /// commands above.
        /// </summary>
        private void ExecutarVerPaginaTermosUso()
		{
			ReleaseHandlers();
			ShowViewModel<TermosUsoViewModel>();
		}

		private void ExecutarVerPaginaPoliticaPrivacidade()
		{
			ReleaseHandlers();
			ShowViewModel<PoliticaPrivacidadeViewModel>();
		}

		private void ExecutarVerPaginaSobre()
		{
			ReleaseHandlers();
			ShowViewModel<SobreViewModel>();
		}

		private void ExecutarVerPaginaPedidosMusicas()
		{
			ReleaseHandlers();
			// The anonymous object is the navigation parameter, so the login page receives
			// menuItem set to the entry the user picked.
			if (Sessao.EstaAutenticado) ShowViewModel<PedidosMusicaViewModel>();
			else ShowViewModel<LoginViewModel>(new { menuItem = MenuItem.Pedidos_Musica });
		}

		private void ExecutarVerPaginaMusicasFavoritas()
		{
			ReleaseHandlers();
			if (Sessao.EstaAutenticado) ShowViewModel<MusicasFavoritasViewModel>();
			else ShowViewModel<LoginViewModel>(new { menuItem = MenuItem.Musicas_Favortias });
        }

		private void ExecutarVerPaginaMeuPerfil()
		{
			ReleaseHandlers();
			if (Sessao.EstaAutenticado) ShowViewModel<PerfilViewModel>();
			else ShowViewModel<LoginViewModel>(new { menuItem = MenuItem.Meu_Perfil });
        }

		private void ExecutarVerPaginaFaleConosco()
		{
			// The check is an exact match on the string "iOS", so on any other platform the
			// command does nothing. Unlike the other handlers, this one does not call
			// ReleaseHandlers.
			if (Sessao.DeviceInfo.OSPlatform == "iOS")
			{
				var serviceEmail = Mvx.Resolve<IEmailService>();
				if (serviceEmail.CanSendEmail)
				{
					// The recipient is the radio's support address, the second argument is null,
					// and the fixed subject marks the message as iOS feedback.
					serviceEmail.ComposeEmail(Sessao.Radio.EmailSuporte, null, "[APP-IOS] FEEDBACK");
				}
				else
				{
					// When the device cannot send mail, a dismissable panel explains why and
					// offers a single "ok" button.
					this.ExibirPainelDispensavel("Você não pode enviar emails. Verifique se o serviço está configurado e ativo.", textoCancelar: "ok");
				}
			}
        }

		/// <summary>
		/// This is async void because MvxCommand takes a plain Action, so the command cannot await
		/// the store call.
		/// </summary>
		private async void ExecutarAvaliarAplicativo()
		{
			ReleaseHandlers();
			var settings = Mvx.Resolve<ISettings>();
			// If settings has no "ITUNES-APPID" key, nothing happens; otherwise the stored string
			// is handed to ReviewAppAsync.
			if (settings.Contains("ITUNES-APPID")) await Mvx.Resolve<IStoreService>().ReviewAppAsync(settings.Get<string>("ITUNES-APPID"));
        }

		private void ExecutarVerPaginaNotificacoes()
		{
			ReleaseHandlers();
			// The notifications entry opens CampanhaViewModel.
			ShowViewModel<CampanhaViewModel>();
        }
        #pragma warning restore S1144 // Unused private types or members should be removed
        #pragma warning restore S4487 // Unread "private" fields should be removed
    }
}
