using System;

namespace Radio.App.Model
{
    /// <summary>
    /// Station info kept in the local cache; UltimaAtualizacao dates the copy.
    /// </summary>
    public class Radio
    {
        public string Nome { get; set; }

        public string Slogan { get; set; }

        public string ImagemCapaUrl { get; set; }

        public string ThumbUrl { get; set; }

        public string EmailSuporte { get; set; }

        public string StreamingMusicNamesUrl { get; set; }

        public string TermosUso { get; set; }

        public string PoliticaPrivacidade { get; set; }

        public DateTime UltimaAtualizacao { get; set; }
    }

    /// <summary>
    /// Answer of the session start: the session token, whether the app's version is outdated, and
    /// the station info (the server sends no UltimaAtualizacao).
    /// </summary>
    public class ApiSessao : Radio
    {
        public string Token { get; set; }

        public bool TemAtualizacao { get; set; }
    }
}
