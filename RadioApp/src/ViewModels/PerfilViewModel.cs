/*
 * Shows the logged-in listener's profile and today's listening time, and offers editing and
 * logout. Start displays a copy of the listener kept in Sessao and then fills TotalAudicao from
 * IAppService. Logout first opens a new session, and only on success clears the stored login
 * through the base class and keeps the new token.
 */
using System;
using System.Runtime.Serialization;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Radio.App.Model;
using Radio.App.Plugins.Analytics;
using Radio.App.Services;

namespace Radio.App.ViewModels
{
	[DataContract]
	public class PerfilViewModel : SimpleViewModel
	{
        private Ouvinte _ouvinte;
        private DateTime _data;
        private string _totalAudicao;
        private MvxCommand _editarCommand;
        private MvxCommand _logoutCommand;

        [DataMember]
        public Ouvinte Ouvinte
        {
            get { return _ouvinte; }
            set { SetProperty(ref _ouvinte, value); }
        }

        [DataMember]
        public DateTime Data
        {
            get { return _data; }
            set { SetProperty(ref _data, value); }
        }

        [DataMember]
        public string TotalAudicao
        {
            get { return _totalAudicao; }
            set { SetProperty(ref _totalAudicao, value); }
        }

        public MvxCommand Editar
        {
            get
            {
                _editarCommand = _editarCommand ?? new MvxCommand(ExecutarEditar);
                return _editarCommand;
            }
        }

        public MvxCommand Logout
        {
            get
            {
                _logoutCommand = _logoutCommand ?? new MvxCommand(ExecutarLogout);
                return _logoutCommand;
            }
        }

        private void ExecutarEditar()
        {
            ShowViewModel<EditarCadastroViewModel>();
        }

        /// <summary>
        /// If the new session cannot be started, nothing changes and the user stays logged in. On
        /// success the base logout clears local data and Sessao, closes this screen and opens
        /// login; only then is the new token stored, since that logout leaves Token untouched.
        /// </summary>
        private async void ExecutarLogout()
        {
            var respostaSessao = await Mvx.Resolve<IAppService>().IniciarSessaoAsync(Sessao.Latitude, Sessao.Longitude, TaskToken);

            if (respostaSessao != null && respostaSessao.EhSucesso)
            {
                ExecutarLogout(true);
                Sessao.Token = respostaSessao.Detalhe;
            }
        }

        //Carrega os dados do ouvinte quando a tela é iniciada
        public override async void Start()
        {
            Mvx.Resolve<IAnalyticsService>().SendView("APP/MEU-PERFIL");

            // A missing phone is shown as "-" on a copy of the session's listener, which keeps
            // its empty phone.
            var ouvinte = Sessao.Ouvinte.ToJson().ToObject<Ouvinte>();
            if (string.IsNullOrEmpty(ouvinte.Telefone))
            {
                ouvinte.Telefone = "-";
            }

            Ouvinte = ouvinte;
            // Only the date part is kept, so the listening time requested is the current day's.
            Data = DateTime.Now.Date;
            TotalAudicao = "00m00s de programação";

            // The placeholder "00m00s" stays on screen if this call fails, or answers null when
            // cancelled or timed out.
            var respostaAudicao = await Mvx.Resolve<IAppService>().ObterAudicaoAsync(Data, TaskToken);

            if (respostaAudicao == null)
            {
                return;
            }

            if (respostaAudicao.EhSucesso)
            {
                // Detalhe is a count of seconds, and minutes are the whole total rather than
                // wrapped at 60: 3725 seconds give "62m05s de programação" and 125 give "02m05s de
                // programação".
                var tempo = TimeSpan.FromSeconds(respostaAudicao.Detalhe);
                TotalAudicao = string.Format("{0:00}m{1:00}s de programação", (int)tempo.TotalMinutes, tempo.Seconds);
            }
            else
            {
                ExibirPainelTemporario("Não foi possível carregar o tempo total de audição da promoção. Se o erro persistir, entre em contato pelo Fale Conosco.", "ok");
            }
        }

        /// <summary>
        /// Unlike Start, this binds the session's own listener object, with no copy and no "-" for
        /// a missing phone.
        /// </summary>
        public void RestoreOnly()
        {
            Ouvinte = Sessao.Ouvinte;
        }
    }
}
