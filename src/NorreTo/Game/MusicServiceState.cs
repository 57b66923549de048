/*
 * States of the music service; Stopped is the default.
 */
namespace NorreTo.Game
{
    public enum MusicServiceState
    {
        Stopped,
        Playing,
        Paused,
        Stopping,
    }
}
