namespace MotionCatalyst.Settings.Program;

/// <summary>
/// Calibration snapshot shape written to and read from <c>General.Settings</c>.
/// </summary>
/// <remarks>
/// <para>
/// <b>General provenance</b> is stored once on the snapshot: <see cref="StationId"/>,
/// <see cref="CalibratedAtUtc"/>, and <see cref="DeviceIdentifiers"/>. Per-plate settings stay on
/// <c>ForcePlateSettings</c>.
/// </para>
/// </remarks>
[Serializable]
public class CalibrationSnapshotSettingV2
{
    /// <summary>Station id at the time the snapshot was written.</summary>
    public Guid StationId { get; set; }

    /// <summary>Wall-clock UTC time of the snapshot write.</summary>
    public DateTime CalibratedAtUtc { get; set; }

    /// <summary>Schema marker; <c>2</c> by default.</summary>
    public int SchemaVersion { get; set; } = 2;

    /// <summary>
    /// Serialized <see cref="MelraLin.Collect.Core.ForcePlate.ForcePlateIdentifier.Identifier"/> values of the
    /// devices covered by the snapshot. An empty list means "unknown".
    /// </summary>
    public List<string> DeviceIdentifiers { get; set; } = new();
}
