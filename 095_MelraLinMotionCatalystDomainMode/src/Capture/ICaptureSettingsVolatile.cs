/*
 * Read-only capture timings: maximum video-to-data delay, update interval and buffering progress
 * interval.
 */
using System;

namespace MelraLin.MotionCatalyst.DomainModel.Capture
{
    public interface ICaptureSettingsVolatile
    {
        TimeSpan MaxVideoAndDataDelay { get; }
        TimeSpan UpdateInterval { get; }
        TimeSpan BufferingProgressInterval { get; }
    }
    
}
