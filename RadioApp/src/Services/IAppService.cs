/*
 * Declares the app's service contracts: live streaming and now-playing, session and login,
 * campaigns, postal-code validation, song requests and ratings, and listener profiles. Most
 * network-facing members are asynchronous, take a CancellationToken and return Resposta<T>, the
 * same envelope Request builds. Callers therefore inspect the returned code and message rather
 * than only catching exceptions. The live-streaming contract mixes synchronous playback control
 * with one async lookup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

using Radio.App.Model;

namespace Radio.App.Services
{
    public interface IAoVivoService
    {
        /// <summary>
        /// Event through which the live service publishes song updates, carried in AoVivoEventArgs.
        /// </summary>
        event EventHandler<AoVivoEventArgs> MusicaAtualizada;

        bool StreamingRodando { get; }

        void IniciarStreaming(string streamingUrl);

        void PararStreaming();

        NoAr ObterTocandoAgora();

        void MusicaAvaliada(NoAr noAr);

        /// <summary>
        /// The only asynchronous member of the live contract; its Resposta&lt;string&gt; holds the
        /// stream address result.
        /// </summary>
        Task<Resposta<string>> ObterUrlStreamAsync(CancellationToken taskToken);
    }

    public interface IAppService
    {
        Task<Resposta<int>> ObterAudicaoAsync(DateTime data, CancellationToken taskToken);
        Task<Resposta<bool>> ContabilizarAudicaoAsync(int segundos, CancellationToken taskToken);
        /// <summary>
        /// Overload taking the app version as four ints (maior, menor, build, revisao) plus a
        /// Facebook value or email and password. It returns the full ApiSessao rather than a
        /// string.
        /// </summary>
        Task<Resposta<ApiSessao>> IniciarSessaoAsync(int maior, int menor, int build, int revisao, string facebook, string email, string senha, double latitude, double longitude, CancellationToken taskToken);
        /// <summary>
        /// Synchronous, unlike its neighbours: derives a Model.Radio from an ApiSessao the caller
        /// already holds.
        /// </summary>
        Model.Radio AtualizarInfoRadio(ApiSessao sessao);
        Task<Resposta<string>> IniciarSessaoAsync(double latitude, double longitude, CancellationToken taskToken);
        Task<Resposta<string>> FazerLoginAsync(string email, string senha, double latitude, double longitude, CancellationToken taskToken);
        Task<Resposta<string>> FazerLoginIntegradoAsync(string facebook, double latitude, double longitude, CancellationToken taskToken);
        /// <summary>
        /// Takes the same four version parts as the session overload and answers with a boolean
        /// inside Resposta.
        /// </summary>
        Task<Resposta<bool>> TemAtualizacaoAsync(int maior, int menor, int build, int revisao, CancellationToken taskToken);
        Task<Resposta<Model.Radio>> ObterInfoRadioAsync(CancellationToken taskToken);
        Task<Resposta<string>> PesquisarITunesAsync(string bundleId, CancellationToken taskToken);
        Task<Resposta<Localizacao>> ObterLocalizacaoAsync(double latitude, double longitude, CancellationToken taskToken);
    }

    public interface ICampanhaService
    {
        Task<Resposta<string>> ContabilizarVisualizacaoAsync(string idCampanha, CancellationToken taskToken);
        Task<Resposta<IEnumerable<Campanha>>> ObterAsync(CancellationToken taskToken);
    }

    public interface ICepService
    {
        Task<Resposta<Cep>> ValidarAsync(string numero, CancellationToken taskToken);
    }    

    public interface IMusicaService
    {
        Task<Resposta<string>> PedirAsync(string titulo, string artista, CancellationToken taskToken);                                            
        /// <summary>
        /// Paged listing driven by pagina and quantidade.
        /// </summary>
        Task<Resposta<IEnumerable<MusicaPedida>>> ObterPedidosAsync(int pagina, int quantidade, CancellationToken taskToken);
        Task<Resposta<string>> AvaliarAsync(Musica musica, int nota, CancellationToken taskToken);
        Task<Resposta<IEnumerable<MusicaAvaliada>>> ObterAvaliacoesAsync(int nota, bool primeiraVez, CancellationToken taskToken);
        /// <summary>
        /// Returns a Musica directly instead of a Resposta envelope, unlike the other members of
        /// this contract.
        /// </summary>
        Task<Musica> ObterDetalhesAsync(Musica musica, CancellationToken taskToken);
    }

    public interface IOuvinteService
    {
        Task<Resposta<string>> IncluirFacebookAsync(Ouvinte ouvinte, CancellationToken taskToken);
        Task<Resposta<string>> IncluirAsync(Ouvinte ouvinte, CancellationToken taskToken);
        Task<Resposta<string>> AtualizarAsync(Ouvinte ouvinte, CancellationToken taskToken);
        Task<Resposta<string>> ResetarSenhaAsync(string email, CancellationToken taskToken);
        Task<Resposta<Ouvinte>> ObterAsync(bool forcarAtualizarCache, CancellationToken taskToken);
    }
}
