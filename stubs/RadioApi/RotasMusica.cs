// Replacement for the radio station's web API (no registry serves it): the "musica/...",
// "cep/..." and "campanha/..." EndPoints: song details, requests and ratings, postal codes,
// campaigns and their views.
using System.Collections.Generic;
using System.Linq;

namespace RadioApi
{
    public sealed partial class ServidorRadio
    {
        private void MapearMusica()
        {
            Api("musica/obter-detalhes", Acesso.Sessao, c =>
            {
                var musica = Musicas.FirstOrDefault(m => Igual(m.Artista, c["artista"]) && Igual(m.Titulo, c["musica"]));
                return musica != null
                    ? Ok(new Musica
                    {
                        Titulo = musica.Titulo,
                        Artista = musica.Artista,
                        Letra = musica.Letra,
                        AlbumCapaUrl = Absoluta(musica.AlbumCapaUrl, c.Base),
                        ArtistaFotoUrl = Absoluta(musica.ArtistaFotoUrl, c.Base),
                    })
                    : Falha(404, "Não encontramos a música " + c["musica"] + " de " + c["artista"] + ".", "música fora da base");
            });

            Api("musica/pedir", Acesso.Ouvinte, c =>
            {
                if (c["musica"].Trim() == string.Empty || c["artista"].Trim() == string.Empty)
                    return Falha(400, "Informe a música e o artista do pedido.", "pedido sem música ou artista");

                Pedidos.Add(new Pedido { Ouvinte = c.Ouvinte.Id, Musica = c["musica"].Trim(), Artista = c["artista"].Trim(), AlbumCapaUrl = c["albumn_url"], Data = Agora() });
                return Ok("Pedido registrado.", "Seu pedido foi registrado. Fique ligado na programação!");
            });

            Api("musica/obter-pedidos", Acesso.Ouvinte, c => DoOuvinte(Pedidos, c));

            Api("musica/avaliar", Acesso.Ouvinte, c =>
            {
                if (!int.TryParse(c["nota"], out var nota) || nota < 1 || nota > 5)
                    return Falha(400, "Escolha uma nota de 1 a 5 estrelas.", "nota inválida: '" + c["nota"] + "'");
                if (c["musica"].Trim() == string.Empty || c["artista"].Trim() == string.Empty)
                    return Falha(400, "Não sabemos qual música você quer avaliar.", "avaliação sem música ou artista");

                var avaliacao = Avaliacoes.FirstOrDefault(a => a.Ouvinte == c.Ouvinte.Id && Igual(a.Musica, c["musica"]) && Igual(a.Artista, c["artista"]));
                if (avaliacao == null)
                    Avaliacoes.Add(avaliacao = new Avaliacao { Ouvinte = c.Ouvinte.Id, Musica = c["musica"].Trim(), Artista = c["artista"].Trim() });
                avaliacao.Nota = nota;
                avaliacao.AlbumCapaUrl = c["albumn_url"];
                avaliacao.Data = Agora();
                return Ok("Avaliação registrada.", "Obrigado pela sua avaliação");
            });

            Api("musica/obter-avaliacoes", Acesso.Ouvinte, c => DoOuvinte(Avaliacoes, c));

            Api("cep/validar", Acesso.Sessao, c =>
            {
                var numero = new string(c["numero"].Where(char.IsDigit).ToArray());
                var cep = Ceps.FirstOrDefault(x => x.Numero == numero);
                return cep != null
                    ? Ok(cep)
                    : Falha(404, "Não encontramos o CEP " + c["numero"] + ".", "CEP fora da base: '" + numero + "'");
            });

            Api("campanha/obter", Acesso.Sessao, c =>
            {
                return Ok(Campanhas.Select(x => new
                {
                    x.Id,
                    x.Titulo,
                    x.Descricao,
                    Url = Absoluta(x.Url, c.Base),
                    x.Data
                }).ToList());
            });

            Api("campanha/contabilizar-visualizacao", Acesso.Sessao, c =>
            {
                var campanha = Campanhas.FirstOrDefault(x => x.Id == c["campanha"]);
                if (campanha == null)
                    return Falha(404, "Esta campanha não está mais disponível.", "campanha desconhecida: '" + c["campanha"] + "'");

                Visualizacoes[campanha.Id] = Visualizacoes.GetValueOrDefault(campanha.Id) + 1;
                return Ok(Visualizacoes[campanha.Id].ToString());
            });
        }

        /// <summary>
        /// The session listener's items dated from data_mais_recente on, newest first.
        /// </summary>
        private static Resposta DoOuvinte<T>(IEnumerable<T> itens, Chamada c) where T : Pedido
        {
            if (!LerData(c["data_mais_recente"], out var desde))
                return DataInvalida(c["data_mais_recente"]);
            return Ok(itens.Where(p => p.Ouvinte == c.Ouvinte.Id && p.Data >= desde).OrderByDescending(p => p.Data).ToList());
        }
    }
}
