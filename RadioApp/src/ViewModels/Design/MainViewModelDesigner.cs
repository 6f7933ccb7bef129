/*
 * Builds a MainViewModel subclass whose state shows a player already playing at volume 50, with a
 * fixed song on air. That song carries a title, artist, cover and artist image addresses, and full
 * lyrics. MediaPlayerState comes from the Plugins.Media namespace, and NoAr and Musica come from
 * the Model namespace.
 */
using Radio.App.Model;
using Radio.App.Plugins.Media;

namespace Radio.App.ViewModels.Design
{
    public sealed class MainViewModelDesigner : MainViewModel
    {
        public MainViewModelDesigner()
        {
            // PlayerState is set directly, and nothing in this constructor derives the other
            // values from it.
            PlayerState = MediaPlayerState.Tocando;
            
            Volume = 50;

            // The start and stop action flags are assigned independently of PlayerState and of
            // each other. Changing one of these lines does not update the others, so keep them in
            // agreement by hand.
            AcaoIniciarPlayerDisponivel = true;

            AcaoPararPlayerDisponivel = false;

            // NoAr holds a nested Musica built in one initializer. Letra separates lines with \n
            // and verses with \n\n, so a view has to render newlines for the verses to appear as
            // separate blocks.
            NoAr = new NoAr
                {
                    Musica = new Musica
                        {
                            Titulo = "Tell Me In The Morning", 
                            Artista = "Cold War Kids",
                            AlbumCapaUrl = "http://s2.vagalume.com/cold-war-kids/images/gt22085.jpg",
                            ArtistaFotoUrl = "http://s2.vagalume.com/cold-war-kids/images/g22085.jpg",
                            Letra = "speak about Greenly\nnow that she's gone\ntake my time when I go to bed\nand I sleep, Lord\nI'm getting over\nrolling over\nI said can you just wait\nto tell me in the morning?\n\nslow it down\nslow it down\nlay it low\nsave it for the morning\n\nI know that you would like\nlike to change me\nmake me softer\ntune your voice like a baby\nI'm using caution\nbet you wanted\nI wish you could wait\nto tell me in the morning\n\nslow it down\nslow it down\nlay it low\nsave it for the morning\n\nI shouted questions\nlike a fierce fire\nyou tried to take me by the arm\ninto the light\nI'm almost over\nrolling over\nI said could you just wait\nto tell me in the morning?\n\nslow it down\nslow it down\nlay it low\nsave it for the morning\n\nand i'll tell you one more thing\nI confess to self deception\npull the lock and pry it open\nthey're pretending to be stolen\nI am my own thief in the night\n\nstruck up for mnay years\njust to get here\nbetween the humility\nand be my own teacher\nI guess it backfired\n'cause my motive\nwas just to take and\nnever kept that way I guess\n\nslow it down\nslow it down\nlay it low\nsave it for the morning\n\nI shouted questions\nlike a fierce fire\nyou tried to take me into your arms and lead me to the light\nI'm almost over\nrolling over\nI said could you just wait\nto tell me in the morning?\n\nslwo it down\nslow it down\nlay it low\nsave it for the moring\n\nand I'll tell you one more thing\nI confess to self deception\npull the lock and pry it open\nthey're pretending to be stolen\nand I am my own thief in the night"}
                };
        }
    }
}
