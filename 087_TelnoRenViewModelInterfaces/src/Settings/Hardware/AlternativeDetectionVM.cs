using System;
using MelraLin.Collect.Core.SensorPlate.Versions;
using TelnoRen.Model.Interfaces.Hardware;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware;

/// <summary>
/// An alternative series detection option for a serial prefix. Wraps a
/// <see cref="DetectionCandidate"/> with UI-relevant properties for the alternatives dropdown.
/// </summary>
public sealed class AlternativeDetectionVM
{
    /// <summary>The underlying detection candidate.</summary>
    public DetectionCandidate Candidate { get; }

    /// <summary>Series version for this alternative.</summary>
    public ISensorPlateVersion Version => this.Candidate.Version;

    /// <summary>Consumed device count for this alternative.</summary>
    public int ConsumedDeviceCount => this.Candidate.ConsumedDeviceCount;

    /// <summary>Localized description of the device count requirement.</summary>
    public string DeviceCountLabel { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="AlternativeDetectionVM"/> class.
    /// </summary>
    /// <param name="candidate">The detection candidate to display as an alternative.</param>
    public AlternativeDetectionVM(DetectionCandidate candidate)
    {
        // Version and ConsumedDeviceCount read through this candidate on each access, so they are
        // not copied.
        this.Candidate = candidate;
        // The label is formatted once at construction, so it keeps the culture active at that time
        // and does not update if the language changes later.
        this.DeviceCountLabel = Loc.Service.GetFormattedString(
            "Settings.SensorPlates.AlternativeDetection.DeviceCount",
            candidate.ConsumedDeviceCount);
    }
}
