/*
 * Lists the user's rated songs for one selected rating from 1 to 5, which the five Nota flags
 * choose. Start logs the view, works out the rating from the flags, loads the list, and only then
 * subscribes to its own PropertyChanged. From then on, setting any flag to true reloads the list
 * for that rating. Each load swaps in a fresh collection, and only the latest load clears the
 * progress indicator.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Radio.App.Model;
using Radio.App.Plugins.Analytics;
using Radio.App.Services;
using MvvmCross.Platform;


namespace Radio.App.ViewModels
{
    [DataContract]
    public class MusicasFavoritasViewModel : SimpleViewModel
    {
        /// <summary>
        /// Rating 1 is the default. The five flags are independent bools, so nothing in this class
        /// forces exactly one of them to be true.
        /// </summary>
        public MusicasFavoritasViewModel()
        {
            _nota1Selecionada = true;
            _nota2Selecionada = false;
            _nota3Selecionada = false;
            _nota4Selecionada = false;
            _nota5Selecionada = false;
        }

        private bool _nota1Selecionada;

        [DataMember]
        public bool Nota1Selecionada
        {
            get => _nota1Selecionada;
            set => SetProperty(ref _nota1Selecionada, value);
        }

        private bool _nota2Selecionada;

        [DataMember]
        public bool Nota2Selecionada
        {
            get => _nota2Selecionada;
            set => SetProperty(ref _nota2Selecionada, value);
        }

        private bool _nota3Selecionada;

        [DataMember]
        public bool Nota3Selecionada
        {
            get => _nota3Selecionada;
            set => SetProperty(ref _nota3Selecionada, value);
        }

        private bool _nota4Selecionada;

        [DataMember]
        public bool Nota4Selecionada
        {
            get => _nota4Selecionada;
            set => SetProperty(ref _nota4Selecionada, value);
        }

        private bool _nota5Selecionada;

        [DataMember]
        public bool Nota5Selecionada
        {
            get => _nota5Selecionada;
            set => SetProperty(ref _nota5Selecionada, value);
        }

        private ObservableCollection<MusicaAvaliada> _musicas = new ObservableCollection<MusicaAvaliada>();

        [DataMember]
        public ObservableCollection<MusicaAvaliada> Musicas
        {
            get => _musicas;
            set => SetProperty(ref _musicas, value);
        }

        public override async void Start()
        {
            Mvx.Resolve<IAnalyticsService>().SendView("APP/MUSICAS-FAVORITAS");
            // Flags are checked from 2 up to 5 and the first true one wins. For example, with
            // Nota3 and Nota5 both true the rating is 3. With all of them false it stays 1, so
            // Nota1 never needs its own test.
            var notaSelecionada = 1;
            if (Nota2Selecionada) notaSelecionada = 2;
            else if (Nota3Selecionada) notaSelecionada = 3;
            else if (Nota4Selecionada) notaSelecionada = 4;
            else if (Nota5Selecionada) notaSelecionada = 5;
            await AtualizaListaMusicas(notaSelecionada);
            // Subscribing after the first load means flag values already set before Start do not
            // cause a second load.
            PropertyChanged += MusicasFavoritasViewModel_PropertyChanged;
        }

        /// <summary>
        /// This is async void because it is an event handler. Each branch reloads only when its
        /// flag becomes true, so clearing a flag leaves the list as it is.
        /// </summary>
        private async void MusicasFavoritasViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals<MusicasFavoritasViewModel>(vm => vm.Nota1Selecionada))
            {
                if (Nota1Selecionada) await AtualizaListaMusicas(1);
            }
            else if (e.PropertyName.Equals<MusicasFavoritasViewModel>(vm => vm.Nota2Selecionada))
            {
                if (Nota2Selecionada) await AtualizaListaMusicas(2);
            }
            else if (e.PropertyName.Equals<MusicasFavoritasViewModel>(vm => vm.Nota3Selecionada))
            {
                if (Nota3Selecionada) await AtualizaListaMusicas(3);
            }
            else if (e.PropertyName.Equals<MusicasFavoritasViewModel>(vm => vm.Nota4Selecionada))
            {
                if (Nota4Selecionada) await AtualizaListaMusicas(4);
            }
            else if (e.PropertyName.Equals<MusicasFavoritasViewModel>(vm => vm.Nota5Selecionada))
            {
                if (Nota5Selecionada) await AtualizaListaMusicas(5);
            }
        }

        /// <summary>
        /// primeiraVez is sent to the service on every load and set to false only after the first
        /// successful response.
        /// </summary>
        private bool primeiraVez = true;
        public async Task AtualizaListaMusicas(int notaSelecionada)
        {
            ProgressoVisivel = true;
            // Songs go to this call's own list, so an earlier call that ends later neither adds
            // to the newer list nor hides its progress.
            var musicas = new ObservableCollection<MusicaAvaliada>();
            try
            {
                // Assigning the new list before the await empties the view at once and marks this
                // call as the latest one.
                Musicas = musicas;

                var resposta = await Mvx.Resolve<IMusicaService>().ObterAvaliacoesAsync(notaSelecionada, primeiraVez, TaskToken);
                // A null response, a null Detalhe or a cancelled token ends the call with the new
                // list left empty; the finally block still runs.
                if (resposta?.Detalhe == null || TaskToken.IsCancellationRequested) return;

                if (resposta.EhSucesso)
                {
                    foreach (var musica in resposta.Detalhe) musicas.Add(musica);
                    primeiraVez = false;
                }
                else
                {
                    // When the service reports failure, its message is shown in a dismissable
                    // panel.
                    this.ExibirPainelDispensavel(resposta.Mensagem.Texto, textoCancelar: "ok");
                }
            }
            catch (System.Exception ex)
            {
                Mvx.Resolve<IAnalyticsService>().SendException("MUSICAS-FAVORITAS-VIEW-ATUALIZAR-LISTA-MUSICAS", ex);
                // Unlike the other list pages, the error is logged and then rethrown instead of
                // being replaced by a friendly message.
                throw;
            }
            finally
            {
                // Example: a load for rating 2 starts, then a load for rating 4 replaces Musicas.
                // When the rating 2 call ends, Musicas no longer equals its list, so the progress
                // indicator stays visible until the rating 4 call finishes.
                if (Musicas == musicas) ProgressoVisivel = false;
            }
        }
    }
}
