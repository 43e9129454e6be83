public static class PlaybackModes
{
    /// <summary>
    /// The three mode buttons of the playback bar.
    /// </summary>
    public enum PlaybackMode
    {
        pause,
        stop,
        play
    }
}
