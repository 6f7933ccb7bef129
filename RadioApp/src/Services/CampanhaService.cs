/*
 * Passes campaign view counting and campaign listing to Proxy.Campanha; when cancellation is
 * already requested, ObterAsync skips the call and returns an empty campaign array with a blank
 * message instead of null, so callers can enumerate it without a null check.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Radio.App.Api;
using Radio.App.Model;

namespace Radio.App.Services
{
    public class CampanhaService : ICampanhaService
    {
        #region Interface
        public Task<Resposta<string>> ContabilizarVisualizacaoAsync(string idCampanha, CancellationToken taskToken)
        {
            return Proxy.Campanha.ContabilizarVisualizacaoAsync(idCampanha, taskToken);
        }

        public async Task<Resposta<IEnumerable<Campanha>>> ObterAsync(CancellationToken taskToken)
        {
            if (taskToken.IsCancellationRequested)
                return new Resposta<IEnumerable<Campanha>>
                {
                    Mensagem = new Mensagem(),
                    Detalhe = new Campanha[0]
                };

            return await Proxy.Campanha.ObterAsync(taskToken);
        }
        #endregion
    }
}
