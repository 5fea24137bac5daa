/*
 * Immutable snapshot of one station, built with object initializers; required members must be set,
 * while the flags, the version name, the count and the id list default to false, null, zero or
 * empty.
 */
using System.Collections.Immutable;

namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// One station row: identity, composed positions, health, calibration and
/// device status.
/// </summary>
public sealed record StationState
{
  public required Guid StationId { get; init; }

  /// <summary>Display label.</summary>
  public required string Name { get; init; }

  /// <summary>
  /// Record equality compares this array by its underlying instance, not element by element.
  /// </summary>
  public required ImmutableArray<PositionState> Positions { get; init; }

  public required StationHealthSummary Health { get; init; }

  public required CalibrationStaleness CalibrationStaleness { get; init; }

  /// <summary>
  /// Required yet nullable, so callers must assign it explicitly, even when null.
  /// </summary>
  public required DateTimeOffset? LastCalibrationUtc { get; init; }

  public required SensorPlateParticipation Participation { get; init; }

  public required AutoAssignConfidence AssignmentConfidence { get; init; }

  public bool HasMissingCalibrationFiles { get; init; }

  public bool HasDeviceTypeMismatch { get; init; }

  public bool HasAmplifierConflictWithSelfDescribing { get; init; }

  public string? AmplifierConflictVersionName { get; init; }

  public required bool IsActive { get; init; }

  public required int SensorPlateVersion { get; init; }

  public required Guid DeviceLayoutId { get; init; }

  public int DetectedUnassignedDeviceCount { get; init; }

  /// <summary>
  /// Starts empty so enumerating it never hits a default array, which throws.
  /// </summary>
  public ImmutableArray<string> UncalibratedDeviceIds { get; init; } = ImmutableArray<string>.Empty;
}
