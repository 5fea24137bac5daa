using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;

namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Convenience selectors over a stream of station rows.
/// </summary>
public static class StationStatesExtensions
{
  /// <summary>
  /// Reactive selector for one station's <see cref="StationState"/>. Emits
  /// only when that station's row changes; emits null if the id is absent.
  /// </summary>
  public static IObservable<StationState?> ForStation(
    this IObservable<ImmutableArray<StationState>> source,
    Guid stationId) =>
    source
      .Select(states => states.FirstOrDefault(s => s.StationId == stationId))
      .DistinctUntilChanged();

  /// <summary>
  /// Reactive selector for the currently-active station. Emits null when no
  /// row has <see cref="StationState.IsActive"/> set.
  /// </summary>
  public static IObservable<StationState?> ForActiveStation(
    this IObservable<ImmutableArray<StationState>> source) =>
    source
      .Select(states => states.FirstOrDefault(s => s.IsActive))
      .DistinctUntilChanged();
}
