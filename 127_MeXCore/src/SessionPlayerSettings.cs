using System;

namespace MeXCore
{
    /// <summary>
    /// Replay and noise-filter settings of a session player.
    /// </summary>
    [Serializable]
    public class SessionPlayerSettings
    {
        private bool replayForward = true;
        private bool useFixedTime = false;
        private int replayDelay = 40;
        private bool noiseFilter = false;
        private int noiseThreshold = 10;
        private int noiseNeighbour = 1;

        public bool ReplayForward
        {
            get { return replayForward; }
            set { replayForward = value; }
        }

        /// <summary>
        /// Replays with ReplayDelay between frames instead of the recorded timestamps.
        /// </summary>
        public bool UseFixedTime
        {
            get { return useFixedTime; }
            set { useFixedTime = value; }
        }

        /// <summary>
        /// Milliseconds between frames when UseFixedTime is set.
        /// </summary>
        public int ReplayDelay
        {
            get { return replayDelay; }
            set { replayDelay = value; }
        }

        public bool NoiseFilter
        {
            get { return noiseFilter; }
            set { noiseFilter = value; }
        }

        /// <summary>
        /// Lowest value that counts as a real touch for the noise filter.
        /// </summary>
        public int NoiseThreshold
        {
            get { return noiseThreshold; }
            set { noiseThreshold = value; }
        }

        /// <summary>
        /// Cells around a real touch that the noise filter keeps.
        /// </summary>
        public int NoiseNeighbour
        {
            get { return noiseNeighbour; }
            set { noiseNeighbour = value; }
        }
    }
}
