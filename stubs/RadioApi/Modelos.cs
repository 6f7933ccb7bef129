// Replacement for the radio station's web API (no registry serves it): the station's data read
// from the data folder and the records the server keeps in memory. Names follow the JSON the app
// reads (Radio.App.Model), PascalCase.
using System;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace RadioApi
{
    /// <summary>
    /// Station fields the app shows (Model.Radio, and the station part of ApiSessao).
    /// </summary>
    public class InfoRadio
    {
        public string Nome { get; set; }
        public string Slogan { get; set; }
        public string ImagemCapaUrl { get; set; }
        public string ThumbUrl { get; set; }
        public string EmailSuporte { get; set; }
        public string StreamingMusicNamesUrl { get; set; }
        public string TermosUso { get; set; }
        public string PoliticaPrivacidade { get; set; }
    }

    /// <summary>
    /// The station as in estacao.json: what the app shows, the app's current version and the
    /// secret the app must send in its "app" header.
    /// </summary>
    public sealed class Estacao : InfoRadio
    {
        public string VersaoAtual { get; set; }
        public string Segredo { get; set; }
    }

    public sealed class ApiSessao : InfoRadio
    {
        public string Token { get; set; }
        public bool TemAtualizacao { get; set; }
    }

    public sealed class Musica
    {
        public string Titulo { get; set; }
        public string Artista { get; set; }
        public string Letra { get; set; }
        public string AlbumCapaUrl { get; set; }
        public string ArtistaFotoUrl { get; set; }
    }

    public sealed class Cep
    {
        public string Numero { get; set; }
        public string Endereco { get; set; }
        public string Bairro { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
    }

    /// <summary>
    /// A campaign; a Url starting with "/" is a landing page of this server.
    /// </summary>
    public sealed class Campanha
    {
        public string Id { get; set; }
        public string Titulo { get; set; }
        public string Descricao { get; set; }
        public string Url { get; set; }
        public DateTime Data { get; set; }
    }

    /// <summary>
    /// One entry of the playlist: "Artista - Titulo", or the station's name between songs.
    /// </summary>
    public sealed class Faixa
    {
        public string Nome { get; set; }
        public int Segundos { get; set; }
    }

    /// <summary>
    /// A place the geocoding stand-in can answer with.
    /// </summary>
    public sealed class Lugar
    {
        public string Cidade { get; set; }
        public string Estado { get; set; }
        public string EstadoSigla { get; set; }
        public string CodigoPostal { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public sealed class AppITunes
    {
        public string BundleId { get; set; }
        public long TrackId { get; set; }
        public string Nome { get; set; }
    }

    /// <summary>
    /// A listener's account on the server: the profile as the app sent it (the app's
    /// Model.Ouvinte in JSON, without Pass), the password and the activation state.
    /// </summary>
    public sealed class Cadastro
    {
        public int Id { get; set; }
        public JsonObject Dados { get; set; }
        public string Email => Texto(Dados, "Email");
        public string FacebookId => Texto(Dados, "FacebookId");
        public string Senha { get; set; }
        public string CodigoAtivacao { get; set; }
        public bool Ativo { get; set; }

        /// <summary>
        /// Code of the last password reset, as the e-mail to the listener would carry it.
        /// </summary>
        public string CodigoNovaSenha { get; set; }

        /// <summary>
        /// A text field of a profile, null when absent or not a text.
        /// </summary>
        public static string Texto(JsonObject dados, string campo)
        {
            return dados[campo] is JsonValue valor && valor.TryGetValue<string>(out var texto) ? texto : null;
        }
    }

    public sealed class SessaoApi
    {
        public string Dispositivo { get; set; }

        /// <summary>
        /// Null for an anonymous session.
        /// </summary>
        public Cadastro Ouvinte { get; set; }
    }

    /// <summary>
    /// A song request; serialized as the app's MusicaPedida.
    /// </summary>
    public class Pedido
    {
        [JsonIgnore]
        public int Ouvinte { get; set; }
        public string Musica { get; set; }
        public string Artista { get; set; }
        public string AlbumCapaUrl { get; set; }
        public DateTime Data { get; set; }
    }

    /// <summary>
    /// A listener's rating of a song (one per song, the last one counts); serialized as the app's
    /// MusicaAvaliada.
    /// </summary>
    public sealed class Avaliacao : Pedido
    {
        public int Nota { get; set; }
    }

    /// <summary>
    /// The answer envelope of every EndPoint (the app's Resposta&lt;T&gt;).
    /// </summary>
    public sealed class Resposta
    {
        public int Codigo { get; set; }
        public Mensagem Mensagem { get; set; }
        public object Detalhe { get; set; }
    }

    /// <summary>
    /// Texto is shown to the user; Interno is the technical detail the app reports.
    /// </summary>
    public sealed class Mensagem
    {
        public string Texto { get; set; }
        public string Interno { get; set; }
    }
}
