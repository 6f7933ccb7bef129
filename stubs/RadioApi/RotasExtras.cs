// Replacement for the radio station's web API (no registry serves it): the routes that are not
// EndPoints: the live stream, the now-playing names, the campaigns' landing pages, the songs'
// images (blank placeholders), and plain stand-ins for Google's geocoding XML and the iTunes lookup.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace RadioApi
{
    public sealed partial class ServidorRadio
    {
        /// <summary>
        /// Eight silent MPEG frames (128 kbps, 44.1 kHz), what the stream sends every 200 ms.
        /// </summary>
        private static readonly byte[] BLOCO_AUDIO = Enumerable.Range(0, 8 * 417)
            .Select(i => (byte)((i % 417) switch { 0 => 0xFF, 1 => 0xFB, 2 => 0x90, 3 => 0x64, _ => 0 }))
            .ToArray();

        /// <summary>
        /// A blank 1x1 PNG: the songs' album covers and artist photos are placeholders.
        /// </summary>
        private static readonly byte[] IMAGEM_VAZIA = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        /// <summary>
        /// False while the station's stream is off the air: its URL answers 503.
        /// </summary>
        public bool Transmitindo { get; set; } = true;

        /// <summary>
        /// For tests: true while the stream's answer is held back, as a slow stream's; it answers
        /// once this is false again.
        /// </summary>
        public bool SegurandoStream { get; set; }

        /// <summary>
        /// How many times the stream was asked for.
        /// </summary>
        public int PedidosStream;

        /// <summary>
        /// A path of this server (starting with "/") as a URL the app can open.
        /// </summary>
        private static string Absoluta(string url, string urlBase)
        {
            return url != null && url.StartsWith("/") ? urlBase + url.Substring(1) : url;
        }

        private void MapearExtras()
        {
            var parando = _app.Lifetime.ApplicationStopping;

            _app.MapGet("/aovivo/stream", async (HttpContext ctx) =>
            {
                Interlocked.Increment(ref PedidosStream);
                while (SegurandoStream && !ctx.RequestAborted.IsCancellationRequested && !parando.IsCancellationRequested)
                {
                    await Task.Delay(100);
                }
                if (!Transmitindo)
                {
                    ctx.Response.StatusCode = 503;
                    return;
                }
                ctx.Response.ContentType = "audio/mpeg";
                using (var fim = CancellationTokenSource.CreateLinkedTokenSource(ctx.RequestAborted, parando))
                {
                    try
                    {
                        while (true)
                        {
                            await ctx.Response.Body.WriteAsync(BLOCO_AUDIO, fim.Token);
                            await ctx.Response.Body.FlushAsync(fim.Token);
                            await Task.Delay(200, fim.Token);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (IOException)
                    {
                    }
                }
            });

            _app.MapGet("/aovivo/tocando", () => Results.Text(FaixaNoAr().Nome, "text/plain; charset=utf-8"));

            _app.MapGet("/campanhas/{id}", (string id) =>
            {
                var campanha = Campanhas.FirstOrDefault(x => x.Url == "/campanhas/" + id);
                string Html(string texto) => texto.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
                return campanha == null
                    ? Results.NotFound()
                    : Results.Text("<html><head><meta charset=\"utf-8\"><title>" + Html(campanha.Titulo) + "</title></head><body><h1>"
                        + Html(campanha.Titulo) + "</h1><p>" + Html(campanha.Descricao) + "</p></body></html>", "text/html; charset=utf-8");
            });

            _app.MapGet("/imagens/{**caminho}", (string caminho) =>
                Musicas.Any(m => m.AlbumCapaUrl == "/imagens/" + caminho || m.ArtistaFotoUrl == "/imagens/" + caminho)
                    ? Results.Bytes(IMAGEM_VAZIA, "image/png")
                    : Results.NotFound());

            _app.MapGet("/geocode/xml", (HttpContext ctx) => Results.Text(Geocodificar(ctx.Request.Query["latlng"].ToString()).ToString(), "application/xml; charset=utf-8"));

            _app.MapGet("/itunes/lookup", (HttpContext ctx) =>
            {
                var app = AppsITunes.FirstOrDefault(a => a.BundleId == ctx.Request.Query["bundleId"].ToString());
                var texto = app == null
                    ? "{\"resultCount\":0, \"results\":[]}"
                    : "{\"resultCount\":1, \"results\":[{\"kind\":\"software\", \"trackId\":" + app.TrackId + ", \"bundleId\":"
                        + JsonSerializer.Serialize(app.BundleId, Json) + ", \"trackName\":" + JsonSerializer.Serialize(app.Nome, Json) + "}]}";
                return Results.Text(texto, "application/json; charset=utf-8");
            });
        }

        /// <summary>
        /// The playlist plays in a loop from midnight of the server's clock.
        /// </summary>
        public Faixa FaixaNoAr()
        {
            var agora = Agora();
            var posicao = (long)(agora - agora.Date).TotalSeconds % Programacao.Sum(f => f.Segundos);
            foreach (var faixa in Programacao)
            {
                if (posicao < faixa.Segundos)
                    return faixa;
                posicao -= faixa.Segundos;
            }
            return Programacao[0];
        }

        /// <summary>
        /// A GeocodeResponse for the place of the data nearest to "lat,lng".
        /// </summary>
        private XElement Geocodificar(string latlng)
        {
            var partes = latlng.Split(',');
            if (partes.Length != 2
                || !double.TryParse(partes[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                || !double.TryParse(partes[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lng))
                return new XElement("GeocodeResponse", new XElement("status", "INVALID_REQUEST"));

            var lugar = Lugares.OrderBy(l => Math.Pow(l.Latitude - lat, 2) + Math.Pow(l.Longitude - lng, 2)).First();
            return new XElement("GeocodeResponse",
                new XElement("status", "OK"),
                new XElement("result",
                    new XElement("type", "street_address"),
                    new XElement("formatted_address", lugar.Cidade + " - " + lugar.EstadoSigla + ", " + lugar.CodigoPostal + ", Brasil"),
                    Componente(lugar.Cidade, lugar.Cidade, "administrative_area_level_2", "political"),
                    Componente(lugar.Estado, lugar.EstadoSigla, "administrative_area_level_1", "political"),
                    Componente("Brasil", "BR", "country", "political"),
                    Componente(lugar.CodigoPostal, lugar.CodigoPostal, "postal_code")));
        }

        private static XElement Componente(string nomeLongo, string nomeCurto, params string[] tipos)
        {
            return new XElement("address_component",
                new XElement("long_name", nomeLongo),
                new XElement("short_name", nomeCurto),
                tipos.Select(t => new XElement("type", t)));
        }
    }
}
