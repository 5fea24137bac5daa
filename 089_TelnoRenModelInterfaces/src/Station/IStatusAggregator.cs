/*
 * Turns one station state snapshot into its list of status items.
 */
using System.Collections.Immutable;

namespace TelnoRen.Model.Interfaces.Station;

public interface IStatusAggregator
{
    ImmutableArray<StatusItem> Evaluate(StationState state);
}
