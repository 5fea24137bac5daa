namespace MelraLin.Collect.AxioForce
{
    /// <summary>
    /// Specifies the maximum precision timing mechanism for AxioForce sessions.
    /// </summary>
    public enum PrecisionClockType
    {
        /// <summary>
        /// Uses Windows Multimedia timer (timeGetTime) for high-precision timing.
        /// Supports 1ms resolution via winmm.dll P/Invoke.
        /// </summary>
        MultiMedia,

        /// <summary>
        /// Uses Windows Query Performance Counter (QPC) for high-precision timing.
        /// High-resolution counter with sub-microsecond granularity.
        /// </summary>
        QPC,
    }
}
