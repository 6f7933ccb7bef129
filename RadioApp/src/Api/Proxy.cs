/*
 * Wraps the radio service's HTTP API as static calls grouped by subject. Every method except the
 * iTunes lookup does the same two things. First it packs its arguments into a body:
 * form-url-encoded pairs, a JSON string or an empty string. Then it hands that body to
 * Request.PostAsync with Sessao.Secret, a token argument, an EndPoint constant, the caller's
 * cancellation token and the flag true. The token argument is Sessao.Token, or empty for the
 * anonymous start. Each method returns the resulting Task<Resposta<T>> without awaiting it, and
 * the nested classes share only the culture field used for number and date text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Plugins.Location;

using Radio.App.Model;
using Radio.App;
using Model = Radio.App.Model;
namespace Radio.App.Api
{
	public static class Proxy
	{
		/// <summary>
		/// Fixed en-US culture used wherever a double or DateTime becomes text, so the body does
		/// not depend on the device's culture. For example, latitude -23.5 becomes "-23.5", where a
		/// culture with a comma decimal separator would give "-23,5". The integer fields use
		/// ToString() with no culture.
		/// </summary>
		private static CultureInfo CULTURA_API = new CultureInfo("en-US");

		public static class App
		{
			/// <summary>
			/// Starts an anonymous session by sending only the coordinates. It passes string.Empty
			/// rather than Sessao.Token as the token argument, the only call here that does so.
			/// </summary>
			public static Task<Resposta<string>> IniciarSessaoAsync(double latitude , double longitude , CancellationToken taskToken)
			{
				var content = new FormUrlEncodedContent(new[]
					{
						new KeyValuePair<string, string>("latitude", latitude.ToString(CULTURA_API)),
						new KeyValuePair<string, string>("longitude", longitude.ToString(CULTURA_API)),
					});

				return Request.PostAsync<string>(Sessao.Secret,
					string.Empty, 
					EndPoint.APP_INICIAR_SESSAO_ANONIMA,
					content, taskToken,true);
			}

			/// <summary>
			/// Sends the email under the key "usuario" with the password and coordinates. Unlike
			/// the anonymous start, it passes Sessao.Token as read at the moment of the call.
			/// </summary>
			public static Task<Resposta<string>> FazerLoginAsync(string email,string senha,double latitude , double longitude , CancellationToken taskToken)
			{
				var content = new FormUrlEncodedContent(new[]
					{
						new KeyValuePair<string, string>("usuario", email),
						new KeyValuePair<string, string>("senha", senha),
						new KeyValuePair<string, string>("latitude", latitude.ToString(CULTURA_API)),
						new KeyValuePair<string, string>("longitude", longitude.ToString(CULTURA_API)),
					});

				return Request.PostAsync<string>(Sessao.Secret,
					Sessao.Token,
					EndPoint.APP_INICIAR_SESSAO_LOGADA,
					content, taskToken,true);
			}

			/// <summary>
			/// Same shape as FazerLoginAsync, but identifies the user by the facebook string
			/// instead of email and password.
			/// </summary>
			public static Task<Resposta<string>> FazerLoginIntegradoAsync(string facebook, double latitude , double longitude , CancellationToken taskToken)
			{
				var content = new FormUrlEncodedContent(new[]
					{
						new KeyValuePair<string, string>("facebook", facebook),
						new KeyValuePair<string, string>("latitude", latitude.ToString(CULTURA_API)),
						new KeyValuePair<string, string>("longitude", longitude.ToString(CULTURA_API)),
					});

				return Request.PostAsync<string>(Sessao.Secret,
					Sessao.Token,
					EndPoint.APP_INICIAR_SESSAO_FACEBOOK,
					content, taskToken,true);
			}
				
			public static Task<Resposta<Model.Radio>> ObterInfoRadioAsync(CancellationToken taskToken)
			{
				// The token travels twice: as a form field named "token" in the body and as the
				// token argument to PostAsync. Both values are read when this method runs.
				var content = new FormUrlEncodedContent(new[]
					{
						new KeyValuePair<string, string>("token", Sessao.Token)
					});

				return Request.PostAsync<Model.Radio>(Sessao.Secret,
					Sessao.Token,
					EndPoint.APP_OBTER_INFO_RADIO,
					content, taskToken,true);
			}

			public static Task<Resposta<string>> ObterStreamingUrlAsync(string qualidadeConexao, CancellationToken taskToken)
			{
				// qualidadeConexao is forwarded unchanged; nothing here limits its values.
				var content = new FormUrlEncodedContent(new[]
					{
						new KeyValuePair<string, string>("qualidadeConexao", qualidadeConexao)
					});
					
				return Request.PostAsync<string>(Sessao.Secret,
					Sessao.Token,
					EndPoint.APP_OBTER_STREAMING_URL,
					content, taskToken,true);
			}

			public static Task<Resposta<bool>> TemAtualizacaoAsync(int maior,int menor,int build,int revisao, CancellationToken taskToken)
			{
				var content = new FormUrlEncodedContent(new[]
					{
						new KeyValuePair<string, string>("maior", maior.ToString()),
						new KeyValuePair<string, string>("menor", menor.ToString()),
						new KeyValuePair<string, string>("build", build.ToString()),
						new KeyValuePair<string, string>("revisao", revisao.ToString()),
					});

				return Request.PostAsync<bool>(Sessao.Secret,
					Sessao.Token,
					EndPoint.APP_TEMATUALIZACAO,
					content, taskToken,true);
			}

			public static Task<Resposta<string>> PesquisarITunesAsync( string bundleId, CancellationToken taskToken)
			{				
				// The base address comes from the RADIO_ITUNES_URL environment variable when it is
				// set, otherwise from the built-in default. bundleId is appended as the query
				// string, and this call passes no Secret, token or true flag as the POST calls do.
				return Request.GetAsync((Environment.GetEnvironmentVariable("RADIO_ITUNES_URL") ?? "http://itunes.apple.com/lookup") + "?bundleId="+bundleId, taskToken);
			}

			/// <summary>
			/// Overload of IniciarSessaoAsync that sends version and login data in one request and
			/// decodes the reply as an ApiSessao. All nine fields are always included in the listed
			/// order, so unused credentials go out as whatever the caller passed.
			/// </summary>
			public static Task<Resposta<ApiSessao>> IniciarSessaoAsync(int maior,int menor,int build,int revisao,string facebook,string email,string senha,double latitude , double longitude , CancellationToken taskToken)
			{
				var content = new FormUrlEncodedContent(new[]
					{
						new KeyValuePair<string, string>("maior", maior.ToString()),
						new KeyValuePair<string, string>("menor", menor.ToString()),
						new KeyValuePair<string, string>("build", build.ToString()),
						new KeyValuePair<string, string>("revisao", revisao.ToString()),
						new KeyValuePair<string, string>("usuario", email),
						new KeyValuePair<string, string>("senha", senha),
						new KeyValuePair<string, string>("facebook", facebook),
						new KeyValuePair<string, string>("latitude", latitude.ToString(CULTURA_API)),
						new KeyValuePair<string, string>("longitude", longitude.ToString(CULTURA_API)),
					});

				return Request.PostAsync<ApiSessao>(Sessao.Secret,
					Sessao.Token,
					EndPoint.APP_INICIAR_SESSAO,
					content, taskToken,true);
			}

			public static Task<Resposta<bool>> ContabilizarAudicaoAsync(int segundos,CancellationToken taskToken)
			{
				// segundos is sent as a plain integer string; for example, 90 becomes "90".
				var content = new FormUrlEncodedContent(new[]
					{
						new KeyValuePair<string, string>("segundos", segundos.ToString())
					});

				return Request.PostAsync<bool>(Sessao.Secret,
					Sessao.Token,
					EndPoint.APP_CONTABILIZAR_AUDICAO,
					content, taskToken,true);
			}

			public static Task<Resposta<int>> ObterAudicaoAsync( DateTime data, CancellationToken taskToken)
			{
				var content = new FormUrlEncodedContent(new[]
					{
						new KeyValuePair<string, string>("data", data.ToString("yyyy/MM/dd HH:mm:ss", CULTURA_API))
					});

				return Request.PostAsync<int>(Sessao.Secret,
					Sessao.Token,
					EndPoint.APP_OBTER_AUDICAO,
					content, taskToken,true);
			}
		}
			
		public static class Campanha
		{
			/// <summary>
			/// Records a view of the campaign given by idCampanha, which is sent under the key
			/// "campanha".
			/// </summary>
			public static Task<Resposta<string>> ContabilizarVisualizacaoAsync(string idCampanha, CancellationToken taskToken)
			{
				var content = new FormUrlEncodedContent(new[]
					{
						new KeyValuePair<string, string>("campanha", idCampanha)
					});

				return Request.PostAsync<string>(Sessao.Secret,
					Sessao.Token,
					EndPoint.CAMPANHA_CONTABILIZAR_VISUALIZACAO,
					content, taskToken, true);
			}

			public static Task<Resposta<System.Collections.Generic.IEnumerable<Model.Campanha>>> ObterAsync(CancellationToken taskToken)
			{				
				// The empty StringContent still gives the POST a body, carrying StringContent's
				// default text/plain type.
				var content = new StringContent(string.Empty);

				return Request.PostAsync<System.Collections.Generic.IEnumerable<Model.Campanha>>(Sessao.Secret,
					Sessao.Token,
					EndPoint.CAMPANHA_OBTER, 
					content, taskToken, true);
			}
		}

		public static class Ouvinte
		{
			public static Task<Resposta<Model.Ouvinte>> ObterAsync(CancellationToken taskToken)
			{				
				// Same empty body as Campanha.ObterAsync; the listener is identified only through
				// the Secret and token arguments.
				var content = new StringContent(string.Empty);

				return Request.PostAsync<Model.Ouvinte>(Sessao.Secret,
					Sessao.Token,
					EndPoint.CONSUMIDOR_OBTER, 
					content, taskToken, true);
			}
			public static Task<Resposta<string>> IncluirFacebookAsync(Model.Ouvinte consumidor, CancellationToken taskToken)
			{				
				// The listener is serialized by its ToJson method. The next line replaces
				// StringContent's default text/plain type so the body is labeled application/json.
				// IncluirAsync and AtualizarAsync build their bodies the same way and differ only
				// in endpoint.
				var content = new StringContent(consumidor.ToJson());
				content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

				return Request.PostAsync<string>(Sessao.Secret,
					Sessao.Token,
					EndPoint.CONSUMIDOR_INCLUIR_FACEBOOK, 
					content, taskToken, true);
			}
			public static Task<Resposta<string>> IncluirAsync(Model.Ouvinte consumidor, CancellationToken taskToken)
			{				
				var content = new StringContent(consumidor.ToJson());
				content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

				return Request.PostAsync<string>(Sessao.Secret,
					Sessao.Token,
					EndPoint.CONSUMIDOR_INCLUIR, 
					content, taskToken, true);
			}
			public static Task<Resposta<string>> AtualizarAsync(Model.Ouvinte consumidor, CancellationToken taskToken)
			{				
				var content = new StringContent(consumidor.ToJson());
				content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

				return Request.PostAsync<string>(Sessao.Secret,
					Sessao.Token,
					EndPoint.CONSUMIDOR_ATUALIZAR, 
					content, taskToken, true);
			}
			public static Task<Resposta<string>> ResetarSenhaAsync(string email,CancellationToken taskToken)
			{
				// Only the email address is sent, under the key "email", to the reset-start
				// endpoint.
				var content = new FormUrlEncodedContent(new[]
					{
						new KeyValuePair<string, string>("email", email)
					});
				
				return Request.PostAsync<string>(Sessao.Secret,
					Sessao.Token,
					EndPoint.CONSUMIDOR_INICIAR_RESETAR_SENHA, 
					content, taskToken, true);
			}

			public static Task<Resposta<string>> AtivarAsync(string codigo,CancellationToken taskToken)
			{
				// codigo is passed through unchanged under the key "codigo".
				var content = new FormUrlEncodedContent(new[]
					{
						new KeyValuePair<string, string>("codigo", codigo)
					});

				return Request.PostAsync<string>(Sessao.Secret,
					Sessao.Token,
					EndPoint.CONSUMIDOR_ATIVAR, 
					content, taskToken, true);
			}
		}
			
		public static class Cep
		{
			public static Task<Resposta<Model.Cep>> ValidarAsync(string numero,CancellationToken taskToken)
			{
				// numero is sent unchanged, with no trimming or format check here, and the reply
				// is decoded as Model.Cep.
				var content = new FormUrlEncodedContent(new[]
					{
						new KeyValuePair<string, string>("numero", numero)
					});

				return Request.PostAsync<Model.Cep>(Sessao.Secret,
					Sessao.Token,
					EndPoint.CEP_VALIDAR, 
					content, taskToken, true);
			}
		}

		public static class Musica
		{
			public static Task<Resposta<string>> PedirAsync(string albumn_url,string artista,string musica, CancellationToken taskToken)
			{
				// Body order follows the array (artista, musica, albumn_url), not the parameter
				// order. AvaliarAsync uses the same three keys plus nota.
				var content = new FormUrlEncodedContent(new[]
					{
						new KeyValuePair<string, string>("artista", artista),
						new KeyValuePair<string, string>("musica", musica),
						new KeyValuePair<string, string>("albumn_url", albumn_url),
					});
				
				return Request.PostAsync<string>(Sessao.Secret,
					Sessao.Token,
					EndPoint.MUSICA_PEDIR,
					content, taskToken, true);
			}

			public static Task<Resposta<System.Collections.Generic.IEnumerable<MusicaPedida>>> ObterPedidosAsync(DateTime data_mais_recente,CancellationToken taskToken)
			{
				// data_mais_recente uses the same en-US "yyyy/MM/dd HH:mm:ss" format as
				// ObterAudicaoAsync. ObterAvaliacoesAsync sends its date the same way, and each
				// reply is decoded as an IEnumerable of the record type.
				var content = new FormUrlEncodedContent(new[]
					{
						new KeyValuePair<string, string>("data_mais_recente", data_mais_recente.ToString("yyyy/MM/dd HH:mm:ss", CULTURA_API))
					});

				return Request.PostAsync<System.Collections.Generic.IEnumerable<MusicaPedida>>(Sessao.Secret,
					Sessao.Token,
					EndPoint.MUSICA_OBTER_PEDIDOS, 
					content, taskToken, true);
			}

			public static Task<Resposta<string>> AvaliarAsync(string albumn_url,string artista, string musica,int nota, CancellationToken taskToken)
			{
				// nota is formatted with ToString() and no culture, and no range check is applied
				// to it here.
				var content = new FormUrlEncodedContent(new[]
					{
						new KeyValuePair<string, string>("nota", nota.ToString()),
						new KeyValuePair<string, string>("artista", artista),
						new KeyValuePair<string, string>("musica", musica),
						new KeyValuePair<string, string>("albumn_url", albumn_url),
					});

				return Request.PostAsync<string>(Sessao.Secret,
					Sessao.Token,
					EndPoint.MUSICA_AVALIAR,
					content, taskToken, true);
			}

			public static Task<Resposta<System.Collections.Generic.IEnumerable<MusicaAvaliada>>> ObterAvaliacoesAsync(DateTime data_mais_recente,CancellationToken taskToken)
			{
				var content = new FormUrlEncodedContent(new[]
					{
						new KeyValuePair<string, string>("data_mais_recente", data_mais_recente.ToString("yyyy/MM/dd HH:mm:ss", CULTURA_API))
					});

				return Request.PostAsync<System.Collections.Generic.IEnumerable<MusicaAvaliada>>(Sessao.Secret,
					Sessao.Token,
					EndPoint.MUSICA_OBTER_AVALIACOES, 
					content, taskToken, true);
			}
				
			public static Task<Resposta<Model.Musica>> ObterDetalhesAsync(string artista, string musica,CancellationToken taskToken)
			{
				// Looks up details by artist and song name only, without the album address the
				// request and rating calls send.
				var content = new FormUrlEncodedContent(new[]
					{
						new KeyValuePair<string, string>("artista", artista),
						new KeyValuePair<string, string>("musica", musica)
					});

				return Request.PostAsync<Model.Musica>(Sessao.Secret,
					Sessao.Token,
					EndPoint.MUSICA_OBTER_DETALHES,
					content, taskToken, true);
			}
		}

	}
}
