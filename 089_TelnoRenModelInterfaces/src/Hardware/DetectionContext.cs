/*
 * Bundles the inputs for a sensor plate detection pass: the filtered devices, the selected and
 * available versions, the configuration source and the station count. Every property must be set
 * when the object is created and can't be reassigned afterwards.
 */
using MelraLin.Collect.Core.SensorPlate.Versions;
using MotionCatalyst.Settings.Program;

namespace TelnoRen.Model.Interfaces.Hardware;

public sealed record DetectionContext
{
    public required IReadOnlyCollection<SensorPlateDeviceWithHardwareDevices> FilteredDevices { get; init; }
    public required ISensorPlateVersion SelectedVersion { get; init; }
    public required ConfigurationSource ConfigurationSource { get; init; }
    public required IReadOnlyList<ISensorPlateVersion> AvailableVersions { get; init; }
    public required int StationCount { get; init; }
}
