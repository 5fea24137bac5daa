namespace TelnoRen.Model.Station;

using TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Pure evaluator for the staleness of a station's persisted calibration.
/// </summary>
/// <remarks>
/// <para>
/// The evaluator is stateless. The caller supplies the snapshot, the current device
/// identifiers, the staleness threshold and the current UTC time. <see cref="DefaultThreshold"/>
/// is 24 hours.
/// </para>
/// <para>
/// Hardware-change detection requires the same number of identifiers and every current
/// identifier to be present in the snapshot (case-insensitive, order ignored). Any difference
/// yields <see cref="CalibrationStaleness.Recalibrate"/>.
/// </para>
/// </remarks>
public static class CalibrationStalenessEvaluator
{
    /// <summary>Default staleness threshold: 24 hours since the snapshot was recorded.</summary>
    public static readonly TimeSpan DefaultThreshold = TimeSpan.FromHours(24);

    /// <summary>
    /// Null snapshot with no current devices counts as Fresh; with any device it needs Recalibrate.
    /// Hardware change always wins over age, and a clock behind the snapshot time counts as zero
    /// elapsed, never negative.
    /// </summary>
    public static CalibrationStaleness Evaluate(
        StationCalibrationSnapshot? snapshot,
        IReadOnlyList<string> currentDeviceIdentifiers,
        TimeSpan staleThreshold,
        DateTime utcNow)
    {
        if (snapshot is null)
        {
            return currentDeviceIdentifiers.Count > 0
                ? CalibrationStaleness.Recalibrate
                : CalibrationStaleness.Fresh;
        }

        if (HasHardwareChanged(snapshot.DeviceIdentifiers, currentDeviceIdentifiers))
        {
            return CalibrationStaleness.Recalibrate;
        }

        // Example: recorded at 08:00, now 07:55 gives zero elapsed and Fresh; now 08:00 the next
        // day is exactly 24 hours and still Fresh, since the threshold is inclusive.
        var elapsed = utcNow - snapshot.CalibratedAtUtc;
        if (elapsed < TimeSpan.Zero)
        {
            elapsed = TimeSpan.Zero;
        }

        return elapsed <= staleThreshold
            ? CalibrationStaleness.Fresh
            : CalibrationStaleness.StaleButReusable;
    }

    /// <summary>
    /// Returns true if the identifier counts differ or any current identifier is absent from the
    /// snapshot's identifiers (case-insensitive, order ignored).
    /// </summary>
    internal static bool HasHardwareChanged(
        IReadOnlyList<string> snapshotIdentifiers,
        IReadOnlyList<string> currentIdentifiers)
    {
        // The count check catches duplicates the set would hide, such as two equal snapshot
        // identifiers against one current one; after it, equal counts make the subset test enough.
        if (snapshotIdentifiers.Count != currentIdentifiers.Count)
        {
            return true;
        }

        // Compare as a set to be position-order-agnostic. If the snapshot's identifiers are
        // exactly the same set as the current list (just possibly reordered), the device mapping
        // still holds. Anything outside the set indicates hardware change.
        var snapshotSet = new HashSet<string>(snapshotIdentifiers, StringComparer.OrdinalIgnoreCase);
        // A current identifier differing only in letter case still matches.
        return !currentIdentifiers.All(snapshotSet.Contains);
    }
}
