namespace TelnoRen.Video.DirectShow.Graph.Playback
{
    /// <summary>
    /// The playback speeds the program offers besides normal speed. A rate of zero cannot be set on
    /// a graph, so the slowest offered speed stands in for it.
    /// </summary>
    public static class CustomPlaybackSpeeds
    {
        /// <summary>
        /// The slowest speed offered: 5% (the lowest of the speed presets the playback hot keys step
        /// through: 5%, 25%, 50%, 75%, 100%).
        /// </summary>
        public const double MinPlaybackSpeed = 0.05;
    }
}
