/*
 * Puts a MusicasFavoritasViewModel subclass into a state where the second of five rating flags is
 * selected and two rated songs are listed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Radio.App.Model;

namespace Radio.App.ViewModels.Design
{
    public sealed class MusicasFavoritasViewModelDesigner : MusicasFavoritasViewModel
    {
        public MusicasFavoritasViewModelDesigner()
        {
            // Exactly one of the five Nota flags is true here; to show a different selection, set
            // that flag to true and the rest to false.
            this.Nota1Selecionada = false;
            this.Nota2Selecionada = true;
            this.Nota3Selecionada = false;
            this.Nota4Selecionada = false;
            this.Nota5Selecionada = false;

            // The songs are gathered in a plain List and then copied into a new
            // ObservableCollection, so Musicas is assigned once rather than filled item by item.
            var musicas = new List<MusicaAvaliada>();
            musicas.Add(new MusicaAvaliada
            {
                AlbumCapaUrl = "http://eil.com/images/main/Audioslave-Be-Yourself-516331.jpg", 
                Artista = "AUDIOSLAVE",
                Musica = "ARE YOU WHAT YOU WANT TO BE",
                Nota = 1,
                Data = DateTime.Now
            });

            musicas.Add(new MusicaAvaliada
            {
                AlbumCapaUrl = "http://eil.com/images/main/Audioslave-Be-Yourself-516331.jpg",
                Artista = "AUDIOSLAVE",
                Musica = "COCHISE",
                Nota = 1,
                Data = DateTime.Now
            });

            Musicas = new ObservableCollection<MusicaAvaliada>(musicas);
        }
    }
}
