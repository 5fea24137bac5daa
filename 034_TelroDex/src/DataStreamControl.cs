namespace TelroDex
{
    /// <summary>
    /// Settings handed to <see cref="TorbetroDevice.StartDataStream"/>: what the sync and aux pins do,
    /// the internal clock and which platforms stream (a bitmask, 0 for all).
    /// </summary>
    public class DataStreamControl
    {
        public enum SyncPinMode
        {
            OFF,
            INPUT,
            OUTPUT,
        }

        public enum AuxPinMode
        {
            OFF,
            INPUT,
            OUTPUT,
        }

        public SyncPinMode syncPinMode;
        public AuxPinMode auxPinMode;
        public int internalClockSource;
        public int internalClockFrequency;
        public int deviceFilterBitmask;
    }
}
