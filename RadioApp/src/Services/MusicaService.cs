/*
 * Handles song requests, ratings and lookups, mostly through Proxy.Musica. Requested and rated
 * songs are cached as lists in local settings: on a sync, the newest cached date goes to the
 * server, new entries are merged with the cache, duplicates are removed by the nested comparers,
 * and the list is saved newest first and read back. Other rating calls answer from the cache
 * alone, and request pages other than 0 return success with no entries. On cancellation PedirAsync
 * returns null, while the list methods return empty results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Radio.App.Api;
using Radio.App.Model;

namespace Radio.App.Services
{
    public class MusicaService : LocalStorageService, IMusicaService
    {
        #region Atributos
#pragma warning disable 414
        private static string _musicaSendoBaixada;
#pragma warning restore 414
        #endregion

        #region Construtor
        public MusicaService()
        {
        }
        #endregion

        #region Interface
        /// <summary>
        /// Looks the song up first and places the request only when that succeeds, sending the
        /// album cover URL it found; an unknown artist or title becomes ERRO_REQUISICAO_INVALIDA
        /// with a user message and no request.
        /// </summary>
        public async Task<Resposta<string>> PedirAsync(string titulo, string artista, CancellationToken taskToken)
        {
            if (taskToken.IsCancellationRequested)
                return null;

            Musica musica = new Musica{ Titulo = titulo, Artista = artista };
            var resultado = await Proxy.Musica.ObterDetalhesAsync(musica.Artista, musica.Titulo, taskToken);
            if (resultado == null || taskToken.IsCancellationRequested)
                return null;

            if (!resultado.EhSucesso)
                return new Resposta<string> { Codigo = CODIGOS.ERRO_REQUISICAO_INVALIDA, Mensagem = new Mensagem { Texto = "Não encontramos a banda ou artista informado. Verifique a escrita e tente novamente." } };

            musica = resultado.Detalhe;

            if (taskToken.IsCancellationRequested)
                return null;

            return await Proxy.Musica.PedirAsync(musica.AlbumCapaUrl, artista, titulo, taskToken);
        }

        public async Task<Resposta<IEnumerable<MusicaPedida>>> ObterPedidosAsync(int pagina, int quantidade, CancellationToken taskToken)
        {
            if (taskToken.IsCancellationRequested)
                return new Resposta<IEnumerable<MusicaPedida>>
                {
                    Mensagem = new Mensagem(),
                    Detalhe = new MusicaPedida[0]
                };

            // Only page 0 talks to the server; any other page returns SUCESSO without setting
            // Detalhe.
            if (pagina == 0)
            {
                var lista = List<MusicaPedida>();
                // With nothing cached, a fixed early date asks for every request; otherwise the
                // newest cached Data is sent, reduced to its day part.
                var maior_data = lista == null ? new DateTime(1900, 1, 1) : lista.Max(p => p.Data);

                var retorno = await Proxy.Musica.ObterPedidosAsync(maior_data.Date, taskToken);
                // A null proxy reply skips both the merge and the re-read and is returned as null.
                if (retorno != null)
                {
                    if (retorno.Codigo == CODIGOS.SUCESSO && retorno.Detalhe != null && retorno.Detalhe.Count() > 0)
                    {
                        if (lista != null)
                            lista.AddRange(retorno.Detalhe);
                        else
                            lista = new List<MusicaPedida>(retorno.Detalhe);

                        // Entries equal on date, song and artist to one already kept are dropped
                        // before the list is saved newest first.
                        var distinct = lista.Distinct(new MusicaPedidaDistinctComparer());
                        var ordered = distinct.OrderByDescending(m => m.Data);
                        UpdateAll(ordered);
                    }

                    //busca toda base criada até o momento
                    retorno.Detalhe = List<MusicaPedida>();
                }

                return retorno;


            }
            else
                return new Resposta<IEnumerable<MusicaPedida>> { Codigo = CODIGOS.SUCESSO };
        }

        public Task<Resposta<string>> AvaliarAsync(Musica musica, int nota, CancellationToken taskToken)
        {
            return Proxy.Musica.AvaliarAsync(musica.AlbumCapaUrl, musica.Artista, musica.Titulo, nota, taskToken);
        }

        public async Task<Resposta<IEnumerable<MusicaAvaliada>>> ObterAvaliacoesAsync(int nota, bool primeiraVez, CancellationToken taskToken)
        {
            if (taskToken.IsCancellationRequested)
                return new Resposta<IEnumerable<MusicaAvaliada>>
                {
                    Mensagem = new Mensagem(),
                    Detalhe = new MusicaAvaliada[0]
                };

            // Only the first call syncs with the server; later calls filter the cached list
            // without a request.
            if (primeiraVez)
            {
                var lista = List<MusicaAvaliada>();
                var maior_data = lista == null ? new DateTime(1900, 1, 1) : lista.Max(p => p.Data);

                var retorno = await Proxy.Musica.ObterAvaliacoesAsync(maior_data.Date, taskToken);
                if (retorno != null)
                {
                    if (retorno.Codigo == CODIGOS.SUCESSO && retorno.Detalhe != null && retorno.Detalhe.Count() > 0)
                    {
                        // As with requests, the newly fetched ratings are merged with the cached
                        // ones, which the server sends no more.
                        var distinct = (lista ?? new List<MusicaAvaliada>()).Concat(retorno.Detalhe).Distinct(new MusicaAvaliadaDistinctComparer());
                        var ordered = distinct.OrderByDescending(m => m.Data);
                        UpdateAll(ordered);
                    }

                    //busca toda base criada até o momento
                    lista = List<MusicaAvaliada>();
                    if (lista == null)
                        lista = new List<MusicaAvaliada>();

                    // The filter by nota runs on the whole merged cache, so ratings with other
                    // scores stay stored but are not returned; Where is deferred, so the filter
                    // runs only when the caller enumerates it.
                    retorno.Detalhe = lista.Where(m => m.Nota == nota);
                }

                return retorno;
            }
            else
            {
                var avaliacoes = List<MusicaAvaliada>();
                if (avaliacoes == null)
                    avaliacoes = new List<MusicaAvaliada>();

                return new Resposta<IEnumerable<MusicaAvaliada>>
                {
                    Codigo = CODIGOS.SUCESSO,
                    Detalhe = avaliacoes.Where(m => m.Nota == nota)
                };
            }
        }

        /// <summary>
        /// Returns a blank Musica on cancellation and a null song as is; otherwise takes the
        /// server's details on success and keeps the given song when the lookup fails.
        /// </summary>
        public async Task<Musica> ObterDetalhesAsync(Musica musica, CancellationToken taskToken)
        {
            if (taskToken.IsCancellationRequested)
                return new Musica();

            if (musica == null)
                return musica;

            try
            {
                // The static field holds the song being fetched and is reset to empty in finally,
                // even when the lookup throws or cancellation returns early.
                _musicaSendoBaixada = musica.Titulo + musica.Artista;

                if (taskToken.IsCancellationRequested)
                    return new Musica();

                var resposta = await Api.Proxy.Musica.ObterDetalhesAsync(musica.Artista, musica.Titulo, taskToken);
                if (resposta != null && resposta.EhSucesso)
                {
                    musica = resposta.Detalhe;
                }
            }
            finally
            {
                _musicaSendoBaixada = string.Empty;
            }

            return musica;
        }



        #endregion

        /// <summary>
        /// Requests match when date, song and artist are equal; the hash XORs those same three
        /// fields, so equal items always hash alike.
        /// </summary>
        private class MusicaPedidaDistinctComparer : IEqualityComparer<MusicaPedida>
        {
            #region IEqualityComparer implementation

            public bool Equals(MusicaPedida x, MusicaPedida y)
            {
                return x.Data == y.Data && x.Musica == y.Musica && x.Artista == y.Artista;
            }

            public int GetHashCode(MusicaPedida obj)
            {
                return obj.Data.GetHashCode() ^ obj.Musica.GetHashCode() ^ obj.Artista.GetHashCode();
            }

            #endregion


        }

        /// <summary>
        /// Ratings also compare the score, so one song rated with two different notes on the same
        /// date stays as two entries.
        /// </summary>
        private class MusicaAvaliadaDistinctComparer : IEqualityComparer<MusicaAvaliada>
        {
            #region IEqualityComparer implementation

            public bool Equals(MusicaAvaliada x, MusicaAvaliada y)
            {
                return x.Data == y.Data && x.Musica == y.Musica && x.Artista == y.Artista && x.Nota == y.Nota;
            }

            public int GetHashCode(MusicaAvaliada obj)
            {
                return obj.Data.GetHashCode() ^ obj.Musica.GetHashCode() ^ obj.Nota.GetHashCode() ^ obj.Artista.GetHashCode();
            }

            #endregion


        }
    }
}
