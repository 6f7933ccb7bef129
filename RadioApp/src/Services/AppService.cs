/*
 * Exposes the app-wide operations, most passed straight to Proxy.App. Radio info is cached in
 * local settings through the inherited Table and Update helpers and refetched once older than
 * TEMPO_MAXIMO_CACHE_RADIO minutes, and AtualizarInfoRadio fills the same cache from a session
 * object. PesquisarITunesAsync reduces a store search reply to the trackId in it, and
 * ObterLocalizacaoAsync turns a reverse geocoding XML reply into a Localizacao. Several async
 * methods return null, not a Resposta, when cancellation is already requested.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Radio.App.Api;
using Radio.App.Model;
using System.Xml.Linq;

namespace Radio.App.Services
{
    /// <summary>
    /// Serviço para acesso a dados e processamentos geral do aplicativo.
    /// </summary>
    public class AppService : LocalStorageService, IAppService
    {
        /// <summary>
        /// Lifetime of the cached radio info in minutes, compared with TotalMinutes in
        /// ObterInfoRadioAsync.
        /// </summary>
        private const int TEMPO_MAXIMO_CACHE_RADIO = 10;

        #region Construtor
        public AppService()
        {
        }
        #endregion

        #region Radio e Filmes
       
        public Task<Resposta<int>> ObterAudicaoAsync(DateTime data, CancellationToken taskToken)
        {
            return Proxy.App.ObterAudicaoAsync(data, taskToken);
        }

        public Task<Resposta<bool>> ContabilizarAudicaoAsync(int segundos, CancellationToken taskToken)
        {
            return Proxy.App.ContabilizarAudicaoAsync(segundos, taskToken);
        }

        public Task<Resposta<ApiSessao>> IniciarSessaoAsync(int maior, int menor, int build, int revisao, string facebook, string email, string senha, double latitude, double longitude, CancellationToken taskToken)
        {
            return Proxy.App.IniciarSessaoAsync(maior, menor, build, revisao, facebook, email, senha, latitude, longitude, taskToken);
        }

        public Task<Resposta<string>> IniciarSessaoAsync(double latitude, double longitude, CancellationToken taskToken)
        {
            return Proxy.App.IniciarSessaoAsync(latitude, longitude, taskToken);
        }

        public Task<Resposta<string>> FazerLoginAsync(string email, string senha, double latitude, double longitude, CancellationToken taskToken)
        {
            return Proxy.App.FazerLoginAsync(email, senha, latitude, longitude, taskToken);
        }

        public Task<Resposta<string>> FazerLoginIntegradoAsync(string facebook, double latitude, double longitude, CancellationToken taskToken)
        {
            return Proxy.App.FazerLoginIntegradoAsync(facebook, latitude, longitude, taskToken);
        }

        public Task<Resposta<bool>> TemAtualizacaoAsync(int maior, int menor, int build, int revisao, CancellationToken taskToken)
        {
            return Proxy.App.TemAtualizacaoAsync(maior, menor, build, revisao, taskToken);
        }

        /// <summary>
        /// Example: a radio saved 12 minutes ago gives 12 &gt; 10, so the server is asked; one
        /// saved exactly 10 minutes ago is not greater than 10, so the cached copy is returned as
        /// SUCESSO.
        /// </summary>
        public async Task<Resposta<Radio.App.Model.Radio>> ObterInfoRadioAsync(CancellationToken taskToken)
        {
            if (taskToken.IsCancellationRequested)
                return null;

            //pega a radio localmente
			Radio.App.Model.Radio radio = Table<Radio.App.Model.Radio>();
            // Age comes from the tick difference between now and UltimaAtualizacao; a missing
            // entry, where Table returns default, also forces the server call.
            if (radio == null || (new TimeSpan(DateTime.Now.Ticks - radio.UltimaAtualizacao.Ticks)).TotalMinutes > TEMPO_MAXIMO_CACHE_RADIO)
                //se não tiver radio, ou se ela tiver mais de x tempo, obtem do servidor
                return await AtualizarInfoRadioAsync(taskToken);
            else
				return new Resposta<Radio.App.Model.Radio> { Detalhe = radio, Codigo = CODIGOS.SUCESSO };
        }

        /// <summary>
        /// Stamps and stores the radio only on SUCESSO, so the next ObterInfoRadioAsync can answer
        /// from cache; the reply is returned as received either way.
        /// </summary>
        async Task<Resposta<Radio.App.Model.Radio>> AtualizarInfoRadioAsync(CancellationToken taskToken)
        {
            //pega do servidor
			Resposta<Radio.App.Model.Radio> radio = await Proxy.App.ObterInfoRadioAsync(taskToken);
            if (radio.Codigo == CODIGOS.SUCESSO)
            {
                radio.Detalhe.UltimaAtualizacao = DateTime.Now;
                Update(radio.Detalhe);
            }

            return radio;
        }

        /// <summary>
        /// Builds the radio from the session fields without a server call, marks it fresh and
        /// overwrites the cached copy, so ObterInfoRadioAsync serves it for the next ten minutes.
        /// </summary>
        public Radio.App.Model.Radio AtualizarInfoRadio(ApiSessao sessao)
        {
			Radio.App.Model.Radio radio = new Radio.App.Model.Radio
            {
                UltimaAtualizacao = DateTime.Now,
                ImagemCapaUrl = sessao.ImagemCapaUrl,
                Nome = sessao.Nome,
                Slogan = sessao.Slogan,
                ThumbUrl = sessao.ThumbUrl,
                EmailSuporte = sessao.EmailSuporte,
                StreamingMusicNamesUrl = sessao.StreamingMusicNamesUrl,
                TermosUso = sessao.TermosUso,
                PoliticaPrivacidade = sessao.PoliticaPrivacidade
            };
            Update(radio);
            
            return radio;
        }

        /// <summary>
        /// Pesquisa no Itunes os dados de bundleId, para compra dos ativos via IAP.
        /// </summary>
        /// <param name="bundleId"></param>
        /// <param name="taskToken"></param>
        /// <returns></returns>
        public async Task<Resposta<string>> PesquisarITunesAsync(string bundleId, CancellationToken taskToken)
        {
            if (taskToken.IsCancellationRequested)
                return null;

            var appId = string.Empty;

            var resposta = await Api.Proxy.App.PesquisarITunesAsync(bundleId, taskToken);
            if (resposta.Codigo == CODIGOS.SUCESSO)
            {
                // Captures the digits between "trackId": and , "bundleId" in the raw reply; the
                // pattern needs that exact spacing, and since the digit run may be empty, a match
                // can still give an empty id.
                var match = Regex.Match(resposta.Detalhe, "\"trackId\":([0-9]*), \"bundleId\"", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                if (match.Success)
                {
                    appId = match.Groups[1].Value;
                }
            }
            // Detalhe is replaced whenever the reply arrives: the trackId on a match, otherwise
            // the empty string, so the raw search text is not passed on.
            resposta.Detalhe = appId;

            return resposta;

        }

        public async Task<Resposta<Localizacao>> ObterLocalizacaoAsync(double latitude, double longitude, CancellationToken taskToken)
        {
            if (taskToken.IsCancellationRequested)
                return null;

            // Coordinates use the invariant culture so the decimal separator is a dot whatever the
            // device locale; RADIO_GEOCODE_URL overrides the base address, and the query asks for
            // rooftop street-address results.
            Resposta<string> cep = await Api.Request.GetAsync((Environment.GetEnvironmentVariable("RADIO_GEOCODE_URL") ?? "https://maps.googleapis.com/maps/api/geocode/xml") + "?latlng=" + latitude.ToString(CultureInfo.InvariantCulture) + "," + longitude.ToString(CultureInfo.InvariantCulture) + "&location_type=ROOFTOP&result_type=street_address&key=YOUR_GOOGLE_MAPS_API_KEY", taskToken);
            if (cep == null)
                return null;
            // A failed request is passed on as a Resposta<Localizacao> with the same code, error
            // and message and no Detalhe.
            if (!cep.EhSucesso)
                return new Resposta<Localizacao> { Codigo = cep.Codigo, Error = cep.Error, Mensagem = cep.Mensagem };

            var doc = XDocument.Parse(cep.Detalhe);
            var result = new Localizacao();
            // Each component is checked type by type; the first known type decides the field and
            // the break ends the inner loop, so a component fills at most one field. City uses
            // long_name, while state, country and postal code use short_name; unmatched fields
            // stay unset.
            foreach (var place in doc.Descendants("address_component"))
            {
                foreach (var type in place.Descendants("type"))
                {
                    if (type.Value == "administrative_area_level_2")
                    {//cidade
                        var cid = place.Element("long_name");
                        if (cid != null)
                        {
                            result.Cidade = cid.Value;
                        }
                        break;
                    }
                    if (type.Value == "administrative_area_level_1")
                    {//estado
                        var est = place.Element("short_name");
                        if (est != null)
                        {
                            result.Estado = est.Value;
                        }
                        break;
                    }
                    if (type.Value == "country")
                    {//pais
                        var pais = place.Element("short_name");
                        if (pais != null)
                        {
                            result.Pais = pais.Value;
                        }
                        break;
                    }
                    if (type.Value == "postal_code")
                    {//codigo postal
                        var codPost = place.Element("short_name");
                        if (codPost != null)
                        {
                            result.CodigoPostal = codPost.Value;
                        }

                        break;
                    }
                }
            }

            // Success is reported even when nothing matched, with an empty Localizacao.
            return new Resposta<Localizacao> { Codigo = CODIGOS.SUCESSO, Detalhe = result };
        }
        #endregion
    }
}
