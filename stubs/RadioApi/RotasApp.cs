// Replacement for the radio station's web API (no registry serves it): the "app/..." EndPoints:
// sessions (anonymous, e-mail and password, Facebook), the station, the stream URL, the update
// check and the listening time.
using System;
using System.Collections.Generic;

namespace RadioApi
{
    public sealed partial class ServidorRadio
    {
        private void MapearApp()
        {
            // Credentials first, then the Facebook id, else an anonymous session.
            Api("app/iniciar-sessao", Acesso.Livre, c =>
            {
                Cadastro ouvinte = null;
                if (c["usuario"].Trim() != string.Empty && c["senha"] != string.Empty)
                {
                    var recusa = Entrar(c["usuario"], c["senha"], out ouvinte);
                    if (recusa != null)
                        return recusa;
                }
                else if (c["facebook"].Trim() != string.Empty && (ouvinte = PorFacebook(c["facebook"])) == null)
                    return FacebookDesconhecido(c["facebook"]);

                var sessao = Info<ApiSessao>(c);
                sessao.Token = NovaSessao(c, ouvinte);
                sessao.TemAtualizacao = TemAtualizacao(c);
                return Ok(sessao);
            });

            Api("app/iniciar-sessao-anonima", Acesso.Livre, c => Ok(NovaSessao(c, null)));

            Api("app/iniciar-sessao-logada", Acesso.Livre, c =>
            {
                return Entrar(c["usuario"], c["senha"], out var ouvinte) ?? Ok(NovaSessao(c, ouvinte));
            });

            Api("app/iniciar-sessao-facebook", Acesso.Livre, c =>
            {
                var ouvinte = PorFacebook(c["facebook"]);
                return ouvinte == null ? FacebookDesconhecido(c["facebook"]) : Ok(NovaSessao(c, ouvinte));
            });

            Api("app/obter-info-radio", Acesso.Sessao, c => Ok(Info<InfoRadio>(c)));

            Api("app/obter-streaming-url", Acesso.Sessao, c => Ok(c.Base + "aovivo/stream"));

            Api("app/tem-atualizacao", Acesso.Sessao, c => Ok(TemAtualizacao(c)));

            Api("app/contabilizar-audicao", Acesso.Ouvinte, c =>
            {
                if (!int.TryParse(c["segundos"], out var segundos) || segundos < 0 || segundos > 86400)
                    return Falha(400, "Não foi possível registrar seu tempo de audição.", "segundos inválidos: '" + c["segundos"] + "'");
                var chave = (c.Ouvinte.Id, Agora().Date);
                Audicoes[chave] = Audicoes.GetValueOrDefault(chave) + segundos;
                return Ok(true);
            });

            Api("app/obter-audicao", Acesso.Ouvinte, c =>
            {
                return LerData(c["data"], out var data) ? Ok(Audicoes.GetValueOrDefault((c.Ouvinte.Id, data.Date))) : DataInvalida(c["data"]);
            });
        }

        /// <summary>
        /// The station as the app reads it, with the now-playing URL on the host the caller used.
        /// </summary>
        private T Info<T>(Chamada c) where T : InfoRadio, new()
        {
            return new T
            {
                Nome = Estacao.Nome,
                Slogan = Estacao.Slogan,
                ImagemCapaUrl = Estacao.ImagemCapaUrl,
                ThumbUrl = Estacao.ThumbUrl,
                EmailSuporte = Estacao.EmailSuporte,
                StreamingMusicNamesUrl = c.Base + "aovivo/tocando",
                TermosUso = Estacao.TermosUso,
                PoliticaPrivacidade = Estacao.PoliticaPrivacidade
            };
        }

        /// <summary>
        /// True when the version sent (maior, menor, build, revisao) is older than VersaoAtual.
        /// </summary>
        private bool TemAtualizacao(Chamada c)
        {
            int Numero(string campo) => int.TryParse(c[campo], out var n) && n > 0 ? n : 0;
            return new Version(Numero("maior"), Numero("menor"), Numero("build"), Numero("revisao")) < Version.Parse(Estacao.VersaoAtual);
        }
    }
}
