/*
 * Contract for Facebook sign-in, token extraction from the authentication reply, profile lookup
 * and sharing. StatusAutenticacao tells ObterToken how the attempt ended.
 */
using System;
using System.Threading.Tasks;

namespace Radio.App.Plugins.Social
{
    public interface IFacebookService
    {
        void IniciarAutenticacao();

        string ObterToken(StatusAutenticacao status, Uri uriResposta);

        Task<Perfil> ObterPerfilAsync(string token);

        Task<bool> CompartilharAsync(string texto);

        void IniciarAutenticacao(object uivc);
    }

    public enum StatusAutenticacao
    {
        Success, UserCancel, ErrorHttp
    }
}
