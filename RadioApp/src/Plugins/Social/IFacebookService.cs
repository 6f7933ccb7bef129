using System;
using System.Threading.Tasks;

namespace Radio.App.Plugins.Social
{
    public interface IFacebookService
    {
        void IniciarAutenticao();

        /// <summary>
        /// Converts the authentication callback into a token.
        /// </summary>
        string ObterToken(StatusAutenticacao status, Uri uriResposta);

        Task<Perfil> ObterPerfilAsync(string token);

        Task<bool> CompartilharASync(string texto);

        /// <summary>
        /// This overload takes an object for a platform view controller.
        /// </summary>
        void IniciarAutenticao(object uivc);
    }

    public enum StatusAutenticacao
    {
        Success, UserCancel, ErrorHttp
    }
}
