/*
 * Hardware-assignment side of the station model. It provides change pulses for plate and manual
 * assignments, streams for the current plate distribution and participation state, and synchronous
 * lookups of the active station and of device assignment.
 */
using System.Reactive;

using MelraLin.Utils.Rx;

using MotionCatalyst.Settings.Program;

namespace TelnoRen.Model.Interfaces.Station;

public interface IStationHardwareStore
{
    /// <summary>
    /// Emits Unit, a pulse with no payload, so subscribers must re-read whatever state they need.
    /// </summary>
    IObservable<Unit> PlateAssignmentsChanged { get; }
    IObservable<Unit> ManualAssignmentsChanged { get; }
    INonBlockingObservable<PlateDistributionResult> DistributionState { get; }
    INonBlockingObservable<SensorPlateParticipation> SensorPlateParticipation { get; }
    INonBlockingObservable<ConfigurationSource> PlateConfigurationSource { get; }

    /// <summary>
    /// Follows the Try pattern: it returns false when no active station id can be given.
    /// </summary>
    bool TryGetActiveStationId(out Guid stationId);
    bool IsDeviceAssigned(string deviceIdentifier, Guid? excludeStationId = null);
    [Obsolete("Use IsDeviceAssigned")]
    bool IsPlateAssigned(string forcePlateIdentifier, Guid? excludeStationId = null);
}
