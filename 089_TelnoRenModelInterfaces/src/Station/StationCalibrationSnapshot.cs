/*
 * Holds the station id, UTC calibration time and device identifiers recorded at calibration, with
 * no setters after construction.
 */
namespace TelnoRen.Model.Interfaces.Station;

/// <summary>Frozen device keys and timestamp when a station last calibrated.</summary>
public sealed class StationCalibrationSnapshot
{
    public StationCalibrationSnapshot(
        Guid stationId,
        DateTime calibratedAtUtc,
        IReadOnlyList<string> deviceIdentifiers)
    {
        StationId = stationId;
        CalibratedAtUtc = calibratedAtUtc;
        // A null list is replaced by an empty array, so DeviceIdentifiers is never null.
        DeviceIdentifiers = deviceIdentifiers ?? Array.Empty<string>();
    }

    public Guid StationId { get; }

    public DateTime CalibratedAtUtc { get; }

    public IReadOnlyList<string> DeviceIdentifiers { get; }
}
