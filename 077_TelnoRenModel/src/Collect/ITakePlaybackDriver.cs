using System;
using System.IO;
using MelraLin.Collect.Core.SensorPlate.Versions;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Utilities.Time;

namespace TelnoRen.Model.Collect;

/// <summary>
/// Interface describing a take file that gets played back through the system
/// </summary>
public interface ITakePlaybackDriver : IDisposable
{
    /// <summary>
    /// Take file that is played back
    /// </summary>
    public FileInfo TakeFilePath { get; }
    /// <summary>
    /// Take replayed from TakeFilePath; GetTime results fall between TakeStartTime and TakeEndTime
    /// rather than starting at zero, since the precision clock does not start from zero.
    /// </summary>
    public ITakeWithData Take { get; }

    /// <summary>
    /// Get the current playback time of the take
    /// </summary>
    public TimeSpan GetTime(IPrecisionClock clock);
    /// <summary>
    /// Playback start time of take; dependent on the take file length.
    /// </summary>
    /// <remarks>
    /// Exists because PrecisionClock doesn't start from zero when creating.
    /// </remarks>
    public TimeSpan TakeStartTime { get; }
    /// <summary>
    /// Playback end time of take.
    /// </summary>
    /// <remarks>
    /// Exists because PrecisionClock doesn't start from zero when creating.
    /// </remarks>
    public TimeSpan TakeEndTime { get; }

    /// <summary>
    /// Sensor-plate version that belongs to the played-back take, usable wherever a layout is keyed
    /// on ISensorPlateVersion.
    /// </summary>
    public ISensorPlateVersion SensorPlateVersion { get; }
}
