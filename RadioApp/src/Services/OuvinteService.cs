using System;
using System.Threading;
using System.Threading.Tasks;
using Radio.App.Api;
using Radio.App.Model;

namespace Radio.App.Services
{
	public sealed class OuvinteService : LocalStorageService, IOuvinteService
	{
		#region Constantes
		/// <summary>
		/// Cached profile age limit in days.
		/// </summary>
		private const int TEMPO_MAXIMO_CACHE_PERFIL = 1;
		#endregion

		#region Construtor
		public OuvinteService()
		{
		}
		#endregion

		#region Interface
		/// <summary>
		/// Inclui um ouvinte com base nos dados do Facebook.
		/// </summary>
		/// <param name="ouvinte"></param>
		/// <param name="taskToken"></param>
		/// <returns></returns>
		public async Task<Resposta<string>> IncluirFacebookAsync (Ouvinte ouvinte, CancellationToken taskToken)
		{
			if (taskToken.IsCancellationRequested)
				return null;

			if (ouvinte == null)
				return null;

			var resposta = await Proxy.Ouvinte.IncluirFacebookAsync(ouvinte, taskToken);
			// The profile is cached with a sync stamp only after a 200 reply, so ObterAsync can
			// serve it for a day.
			if (resposta != null && resposta.Codigo == CODIGOS.SUCESSO) {
				ouvinte.DataUltimaSincronizacao = DateTime.Now;
				Update (ouvinte);
			}

			return resposta;
		}

		/// <summary>
		/// Inclui um novo ouvinte para a radio requisitada.
		/// </summary>
		/// <param name="ouvinte"></param>
		/// <param name="taskToken"></param>
		/// <returns></returns>
		public async Task<Resposta<string>> IncluirAsync (Ouvinte ouvinte, CancellationToken taskToken)
		{
			if (taskToken.IsCancellationRequested)
				return null;

			if (ouvinte == null)
				return null;

			var resposta = await Proxy.Ouvinte.IncluirAsync(ouvinte, taskToken);
			if (resposta != null && resposta.Codigo == CODIGOS.SUCESSO) {
				ouvinte.DataUltimaSincronizacao = DateTime.Now;
				Update (ouvinte);
			}

			return resposta;
		}

		/// <summary>
		/// Atualiza os dados do ouvinte para a radio requisitada.
		/// </summary>
		/// <param name="ouvinte"></param>
		/// <param name="taskToken"></param>
		/// <returns></returns>
		public async Task<Resposta<string>> AtualizarAsync (Ouvinte ouvinte, CancellationToken taskToken)
		{
			if (taskToken.IsCancellationRequested)
				return null;

			if (ouvinte == null)
				return null;

			var resposta = await Proxy.Ouvinte.AtualizarAsync(ouvinte, taskToken);
			if (resposta != null && resposta.Codigo == CODIGOS.SUCESSO) {
				ouvinte.DataUltimaSincronizacao = DateTime.Now;
				Update (ouvinte);
			}

			return resposta;
		}

		public async Task<Resposta<string>> ResetarSenhaAsync (string email, CancellationToken taskToken)
		{
			if (taskToken.IsCancellationRequested)
				return null;

			return await Proxy.Ouvinte.ResetarSenhaAsync(email, taskToken);
		}

		/// <summary>
		/// Retorna os dados do ouvinte para a radio informada.
		/// </summary>
		public async Task<Resposta<Ouvinte>> ObterAsync(bool forcarAtualizarCache, CancellationToken taskToken)
		{
			if (taskToken.IsCancellationRequested)
				return null;

			//pega o ouvinte local
			var ouvinte = Table<Ouvinte>();
			// Refetches when forced, when nothing is cached, or when the last sync is more than
			// one day old.
			if (forcarAtualizarCache || ouvinte == null || (DateTime.Now - ouvinte.DataUltimaSincronizacao).TotalDays > TEMPO_MAXIMO_CACHE_PERFIL)
			{
				//vai pegar atualizado do servidor
				var resultado = await Proxy.Ouvinte.ObterAsync(taskToken);
				if (resultado != null && resultado.Codigo == CODIGOS.SUCESSO)
				{
					ouvinte = resultado.Detalhe;
					//marca data de sinc
					ouvinte.DataUltimaSincronizacao = DateTime.Now;
					//atualiza localmente
					Update(ouvinte);
				}

				// A failed fetch returns the server reply and leaves any older cached profile in
				// place.
				return resultado;
			}
			else
			{
				return new Resposta<Ouvinte>
				{
					Detalhe = ouvinte,
					Codigo = CODIGOS.SUCESSO
				};
			}

		}

		#endregion
	}
}
