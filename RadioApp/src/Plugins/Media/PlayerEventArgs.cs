using System;

namespace Radio.App.Plugins.Media
{
    /// <summary>
    /// Carries the player's state, and its volume from 0 to 100, to event subscribers.
    /// </summary>
    public class PlayerEventArgs : EventArgs
    {
        public PlayerEventArgs(MediaPlayerState playerState)
        {
            PlayerState = playerState;
        }

        public MediaPlayerState PlayerState { get; private set; }

        public double Volume { get; set; }
    }
}
