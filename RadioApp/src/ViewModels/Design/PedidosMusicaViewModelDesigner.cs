/*
 * Fills a PedidosMusicaViewModel subclass with seven identical song requests, all sharing the same
 * artist, title and cover address. Each request is dated when the object is constructed. The
 * entries are collected in a local List and then handed over in one step as a new
 * ObservableCollection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Radio.App.Model;

namespace Radio.App.ViewModels.Design
{
    public sealed class PedidosMusicaViewModelDesigner : PedidosMusicaViewModel
    {
        public PedidosMusicaViewModelDesigner()
        {
            // The list is local; only the copy made into Musicas at the end stays reachable from
            // the view model.
            var musicas = new List<MusicaPedida>();
            // Each entry reads DateTime.Now separately, so the seven dates can differ by the small
            // time between these calls.
            musicas.Add(new MusicaPedida
            {
                AlbumCapaUrl = "http://eil.com/images/main/Audioslave-Be-Yourself-516331.jpg",
                Artista = "AUDIOSLAVE",
                Musica = "COCHISE", 
                Data = DateTime.Now
            });

            musicas.Add(new MusicaPedida
            {
                AlbumCapaUrl = "http://eil.com/images/main/Audioslave-Be-Yourself-516331.jpg",
                Artista = "AUDIOSLAVE",
                Musica = "COCHISE", 
                Data = DateTime.Now
            });

            musicas.Add(new MusicaPedida
            {
                AlbumCapaUrl = "http://eil.com/images/main/Audioslave-Be-Yourself-516331.jpg",
                Artista = "AUDIOSLAVE",
                Musica = "COCHISE", 
                Data = DateTime.Now
            });

            musicas.Add(new MusicaPedida
            {
                AlbumCapaUrl = "http://eil.com/images/main/Audioslave-Be-Yourself-516331.jpg",
                Artista = "AUDIOSLAVE",
                Musica = "COCHISE", 
                Data = DateTime.Now
            });

            musicas.Add(new MusicaPedida
            {
                AlbumCapaUrl = "http://eil.com/images/main/Audioslave-Be-Yourself-516331.jpg",
                Artista = "AUDIOSLAVE",
                Musica = "COCHISE", 
                Data = DateTime.Now
            });

            musicas.Add(new MusicaPedida
            {
                AlbumCapaUrl = "http://eil.com/images/main/Audioslave-Be-Yourself-516331.jpg",
                Artista = "AUDIOSLAVE",
                Musica = "COCHISE", 
                Data = DateTime.Now
            });

            musicas.Add(new MusicaPedida
            {
                AlbumCapaUrl = "http://eil.com/images/main/Audioslave-Be-Yourself-516331.jpg",
                Artista = "AUDIOSLAVE",
                Musica = "COCHISE", 
                Data = DateTime.Now
            });

            // Musicas receives a new collection instead of having items added, so any collection
            // the base class held before is replaced.
            Musicas = new ObservableCollection<MusicaPedida>(musicas);
        }
    }
}
