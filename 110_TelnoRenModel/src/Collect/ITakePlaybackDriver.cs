using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Utils.Time;
using TelnoRen.Model.Interfaces.Entities.Wrappers;
using System;
using System.IO;

namespace TelnoRen.Model.Collect
{
    /// <summary>
    /// Driver that can open a take and replay its sensor/video data in a given direction.
    /// </summary>
    public interface ITakePlaybackDriver : IDisposable
    {
        // Metadata, etc.

        /// <summary>
        /// Version of the sensor plate for the given take.
        /// </summary>
        ISensorPlateVersion SensorPlateVersion { get; }

        // Take control/monitor

        /// <summary>
        /// The take being played.
        /// </summary>
        ITakeWithData Take { get; }

        /// <summary>
        /// Overall end time
        /// </summary>
        TimeSpan TakeEndTime { get; }

        /// <summary>
        /// Path to the take's data file.
        /// </summary>
        FileInfo TakeFilePath { get; }

        /// <summary>
        /// Overall start time
        /// </summary>
        TimeSpan TakeStartTime { get; }

        /// <summary>
        /// Offset from the start, measured by a given clock reference.
        /// </summary>
        TimeSpan GetTime(IPrecisionClock clock);
    }
}
