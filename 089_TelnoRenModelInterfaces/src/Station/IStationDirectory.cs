/*
 * Read side of the station model. It exposes the station list, the active station and the progress
 * of a station switch as observable streams, plus a few synchronous values for callers that read
 * once instead of subscribing. Switch progress appears both as the combined SwitchStatus stream
 * and as older separate streams, which are marked obsolete.
 */
using System.Collections.Immutable;

using DynamicData;

using MelraLin.Utils.Rx;

using MotionCatalyst.Settings.Program;

namespace TelnoRen.Model.Interfaces.Station;

public interface IStationDirectory
{
    IObservableList<IStation> Stations { get; }
    INonBlockingObservable<IStation> ActiveStation { get; }
    INonBlockingObservable<bool> IsMultiStationMode { get; }
    INonBlockingObservable<bool> IsMultiStationLicensed { get; }
    INonBlockingObservable<bool> HasHandednessMismatch { get; }
    INonBlockingObservable<bool> IsOverrideActive { get; }
    bool IsMultiStationUserEnabled { get; }
    /// <summary>
    /// The optional excludeStationId names one station to leave out of the check; when it is null,
    /// no station is left out.
    /// </summary>
    bool IsPlayerAssignedToStation(int studentId, Guid? excludeStationId = null);
    StationSwitchMode SwitchMode { get; }
    StationConfiguration Configuration { get; }
    INonBlockingObservable<string?> LastSwitchReason { get; }
    IStationEventLog EventLog { get; }
    bool IsSwitchingStation { get; }
    INonBlockingObservable<bool> IsSwitchingStationObs { get; }
    INonBlockingObservable<string?> SwitchTargetName { get; }
    [Obsolete("Use SwitchStatus instead. SwitchTransitionError is a bare Subject and misses errors for late subscribers. Will be removed after V-VM-4 migrates StationSwitcherVM.")]
    IObservable<string?> SwitchTransitionError { get; }
    [Obsolete("Use SwitchStatus instead. Will be removed after V-VM-4 migrates StationSwitcherVM.")]
    INonBlockingObservable<bool> AllStationsUnhealthy { get; }
    INonBlockingObservable<StationSwitchStatus> SwitchStatus { get; }
    IObservable<ImmutableArray<StationState>> StationStates { get; }
}
