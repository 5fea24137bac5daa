/*
 * Stores calibration snapshots by station id and can get, save or remove one, or return all of
 * them as an immutable array.
 */
using System.Collections.Immutable;

namespace TelnoRen.Model.Interfaces.Station;

public interface ICalibrationSnapshotStore
{
    StationCalibrationSnapshot Get(Guid stationId);
    void Save(StationCalibrationSnapshot snapshot);
    void Remove(Guid stationId);
    ImmutableArray<StationCalibrationSnapshot> GetAll();
}
