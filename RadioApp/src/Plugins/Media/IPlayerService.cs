using System;
using System.Runtime.Serialization;

namespace Radio.App.Plugins.Media
{
    /// <summary>
    /// The numbers are not in order (1 to 6), so treat values by name and never by order or
    /// arithmetic.
    /// </summary>
    [DataContract]
    public enum MediaPlayerState
    {
        [EnumMember]
        Pausado = 6,
        [EnumMember]
        Parado = 5,
        [EnumMember]
        Buffering = 2,        
        [EnumMember]
        Tocando = 3,
        [EnumMember]
        Encerrado = 1,
        [EnumMember]
        Erro = 4
    }

    /// <summary>
    /// Plays a live stream. Failures are raised through MediaFailed and not as exceptions from
    /// Play.
    /// </summary>
    public interface IPlayerService
    {
        event EventHandler<PlayerEventArgs> VolumeChanged;
        event EventHandler<PlayerEventArgs> CurrentStateChanged;
        event EventHandler MediaFailed;

        MediaPlayerState CurrentPlayerState { get; }
        double Volume { get; set; }

        void Stop();
        void Play(Uri streamingUri);       
    }
}
