/*
 * Runs a background polling loop while the stream is on. Each round downloads the raw names text
 * from Sessao.Radio.StreamingMusicNamesUrl, decodes it as UTF-8, trims it and hands it to the
 * update step. That step splits the text into artist and title, asks IMusicaService for the song's
 * details and stores the result that ObterTocandoAgora returns. IniciarStreaming starts the loop
 * and PararStreaming cancels it, and Sessao.Radio must already be loaded before the loop starts.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Platform;
using Radio.App.Api;
using Radio.App.Model;

namespace Radio.App.Services
{
    /// <summary>
    /// Follows what the station has on air: while the stream runs, it polls the station's
    /// now-playing names ("Artista - Titulo") and raises MusicaAtualizada with the song's details
    /// each time the song changes.
    /// </summary>
    public class AoVivoService : IAoVivoService
    {
        /// <summary>
        /// Seconds between two polls of the now-playing names.
        /// </summary>
        private const int INTERVALO_ATUALIZACAO = 5;
        private const string QUALIDADE_CONEXAO = "alta";

        private CancellationTokenSource _cancellationToken;
        /// <summary>
        /// Last text seen; it is cleared on each start so the first poll always publishes a song.
        /// </summary>
        private string _nomesNoAr;
        private NoAr _noAr;

        public event EventHandler<AoVivoEventArgs> MusicaAtualizada;

        public bool StreamingRodando { get; private set; }

        public void IniciarStreaming(string streamingUrl)
        {
            StreamingRodando = true;
            _cancellationToken = new CancellationTokenSource();
            _nomesNoAr = null;

            // The loop's task is discarded, so the caller never waits on it and it runs until the
            // token is cancelled.
            _ = MonitorarNoArAsync(_cancellationToken.Token);
        }

        public void PararStreaming()
        {
            StreamingRodando = false;
            // Cancelling ends the loop at its next check or inside its delay; the null check
            // covers a stop that comes before any start.
            _cancellationToken?.Cancel();
        }

        public NoAr ObterTocandoAgora()
        {
            return _noAr;
        }

        public void MusicaAvaliada(NoAr noAr)
        {
            if (noAr != null && noAr.Musica != null)
                noAr.Musica.AvaliacaoRealizada = true;
        }

        public Task<Resposta<string>> ObterUrlStreamAsync(CancellationToken taskToken)
        {
            return Proxy.App.ObterStreamingUrlAsync(QUALIDADE_CONEXAO, taskToken);
        }

        private async Task MonitorarNoArAsync(CancellationToken taskToken)
        {
            while (!taskToken.IsCancellationRequested)
            {
                var nomes = await Request.GetRawAsync(Sessao.Radio.StreamingMusicNamesUrl, taskToken);
                if (nomes != null)
                    await AtualizarNoArAsync(Encoding.UTF8.GetString(nomes).Trim(), taskToken);

                try
                {
                    // 5 seconds times 1000 gives a 5000 ms wait, and a cancellation during the
                    // wait ends the loop here.
                    await Task.Delay(INTERVALO_ATUALIZACAO * 1000, taskToken);
                }
                catch (TaskCanceledException)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// A text without " - " (the station's own name, between songs) becomes a title with no
        /// artist.
        /// </summary>
        private async Task AtualizarNoArAsync(string nomes, CancellationToken taskToken)
        {
            if (nomes == _nomesNoAr)
                return;
            _nomesNoAr = nomes;

            var separador = nomes.IndexOf(" - ", StringComparison.Ordinal);
            // For "Ana - Luz" the separator is at index 3, giving the artist "Ana" and, from index
            // 6, the title "Luz".
            var musica = separador < 0
                ? new Musica { Titulo = nomes, Artista = string.Empty }
                : new Musica { Artista = nomes.Substring(0, separador), Titulo = nomes.Substring(separador + 3) };

            musica = await Mvx.Resolve<IMusicaService>().ObterDetalhesAsync(musica, taskToken);
            // Checked after the lookup so that a stream stopped in the meantime publishes nothing.
            if (taskToken.IsCancellationRequested)
                return;

            _noAr = new NoAr { Musica = musica };
            MusicaAtualizada?.Invoke(this, new AoVivoEventArgs(_noAr));
        }
    }
}
