using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using System;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Station;

namespace TelnoRen.Model.Interfaces;

/// <summary>
/// Manages device layout configuration lifecycle: auto-detection via ROI LEDs,
/// manual assignment from the layout picker, and persistence in statics.json.
/// </summary>
public interface IDeviceLayoutModel
{
    /// <summary>
    /// Emits <c>true</c> when every known layout is complete (matches station assignment, version
    /// is supported, and either Controller Direct or auto-detect succeeded). Emits <c>false</c>
    /// otherwise. Used to gate capture / post-processing on a fully configured sensor plate.
    /// </summary>
    IObservable<bool> IsAllComponentsDetected { get; }

    /// <summary>
    /// Starts an auto-detection pass and hands back the detector that drives it; the caller owns
    /// the result and its lifetime.
    /// </summary>
    IDeviceLayoutComponentDetector BeginDetection();

    /// <summary>
    /// Sets the layout identity for a device-version entry and fires the configuration
    /// observable, equivalent to a successful auto-detection. Used by the UI picker when
    /// the user selects an existing layout, or when the user-version picker assigns a new version.
    /// </summary>
    void SetLayoutIdDevice(
        Guid layoutDeviceId,
        ForcePlateIdentifier identifier,
        Guid? stationId = null);

    /// <summary>
    /// Sets the layout identity for a pressure pad device-version entry.
    /// Same semantics as the force plate overload.
    /// </summary>
    void SetLayoutIdDevice(
        Guid layoutDeviceId,
        PressurePadIdentifier identifier,
        Guid? stationId = null);

    /// <summary>
    /// Gets the configured version (device version with layout) for a station, or null.
    /// Optionally uses a preferred version (e.g. from station settings).
    /// </summary>
    ISensorPlateVersionWithDeviceLayout? GetVersionWithLayoutForStation(
        IStation station,
        ISensorPlateVersion? preferredVersion = null);

    /// <summary>
    /// Creates or refreshes the <see cref="ISensorPlateVersionWithDeviceLayout"/> entry for
    /// the given version. Produces an entry when the version is supported, regardless of
    /// whether it came from UI-picker selection, manual configuration, or auto-detection.
    /// </summary>
    void EnsureLayoutEntry(ISensorPlateVersion version, DeviceLayoutWithName layout);
}
