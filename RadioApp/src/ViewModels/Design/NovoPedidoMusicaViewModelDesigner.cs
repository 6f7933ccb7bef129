/*
 * Prefills Artista and Musica of a NovoPedidoMusicaViewModel subclass with a fixed song request.
 */
namespace Radio.App.ViewModels.Design
{
    public class NovoPedidoMusicaViewModelDesigner : NovoPedidoMusicaViewModel
    {
        public NovoPedidoMusicaViewModelDesigner()
        {
            Artista = "AUDIOSLAVE";
            Musica = "COCHISE";
        }
    }
}
