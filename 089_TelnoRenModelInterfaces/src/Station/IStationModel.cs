/*
 * Combines the directory, command and hardware-store views into one disposable station model, and
 * adds per-station configurability.
 */
using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces.Station;

public interface IStationModel : IStationDirectory, IStationCommands, IStationHardwareStore, IDisposable
{
    INonBlockingObservable<StationConfigurability> GetConfigurability(Guid stationId);
}
