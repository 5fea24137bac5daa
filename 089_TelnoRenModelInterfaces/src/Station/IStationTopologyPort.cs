/*
 * Narrow view that streams only the number of stations.
 */
namespace TelnoRen.Model.Interfaces.Station;

public interface IStationTopologyPort
{
    IObservable<int> StationCount { get; }
}
