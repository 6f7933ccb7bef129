/*
 * Validates a CEP through Proxy.Cep after removing every dot, so 12.345-678 is sent as 12345-678.
 */
using System.Threading;
using System.Threading.Tasks;
using Radio.App.Api;
using Radio.App.Model;

namespace Radio.App.Services
{
    /// <summary>
    /// Serviço de validação de CEPs.
    /// </summary>
    public sealed class CepService : ICepService
    {
        #region Interface
        public Task<Resposta<Cep>> ValidarAsync(string numero, CancellationToken taskToken)
        {
            return Proxy.Cep.ValidarAsync(numero.Replace(".", string.Empty), taskToken);
        }

        #endregion
    }
}
