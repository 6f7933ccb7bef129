using System;

namespace Radio.App.Model
{
    public class Musica
    {
        public string Titulo { get; set; }

        public string Artista { get; set; }

        public string Letra { get; set; }

        public string AlbumCapaUrl { get; set; }

        public string ArtistaFotoUrl { get; set; }

        /// <summary>
        /// Set once the listener rated this song, which turns voting off for it.
        /// </summary>
        public bool AvaliacaoRealizada { get; set; }
    }

    /// <summary>
    /// The song on air now.
    /// </summary>
    public class NoAr
    {
        public Musica Musica { get; set; }
    }

    public class MusicaPedida
    {
        public string Musica { get; set; }

        public string Artista { get; set; }

        public string AlbumCapaUrl { get; set; }

        public DateTime Data { get; set; }
    }

    public class MusicaAvaliada
    {
        public string Musica { get; set; }

        public string Artista { get; set; }

        public string AlbumCapaUrl { get; set; }

        public int Nota { get; set; }

        public DateTime Data { get; set; }
    }
}
