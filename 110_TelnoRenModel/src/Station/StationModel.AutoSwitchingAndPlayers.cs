/*
 * Moves the active station between stations, either automatically from a player's handedness or
 * from an opened take, and manages which player each station holds. Handedness and take events
 * funnel into SetActiveStationInternal, which blocks overlapping switches with
 * _isSwitchingStation, refuses during a busy capture or toward a Blocked or Incomplete station,
 * and records the prior station, override flag and switch reason that RevertToOriginalStation
 * later restores. The player commands change a station's ActivePlayer, call NotifyStateChanged,
 * and pass the active station's player to _activeStudentService. ApplyConfiguration sets the
 * switch mode and multi-station flag for Dual or single setups, and RepairPlatesHeldByTwoStations
 * settles a force plate claimed by several stations.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using TelnoRen.Model.Interfaces.Station;
using DynamicData;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Model.Station;

public sealed partial class StationModel : IStationModel, IStationDirectory, IStationCommands, IStationHardwareStore, IDisposable
{
    // Log text is formatted with the invariant culture, so logs read the same on every machine.
    private static string Fmt(FormattableString message) => FormattableString.Invariant(message);

    private void RevertToOriginalStation()
    {
        // Guid.Empty means no switch was recorded, so there is nothing to return to.
        if (_preSwitchStationId == Guid.Empty) return;

        // If the recorded station has been removed since the switch, the revert is silently
        // dropped and the current station stays active.
        var originalStation = _stations.Items.FirstOrDefault(s => s.Id == _preSwitchStationId);
        if (originalStation is null) return;

        _activeStation.OnNext(originalStation);
        _stationSettings.ActiveStationId = originalStation.Id;
        _stationSettings.Save();
        // The override flag and switch reason are restored from the snapshot as well, so observers
        // see the state from before the switch, not just the earlier station.
        _isOverrideActive.OnNext(_preSwitchOverrideActive);
        _lastSwitchReason.OnNext(_preSwitchLastSwitchReason);

        Log.Model.Info(Fmt($"Reverted to original station '{originalStation.Name}'"));
    }

    private void SwitchToHandednessStation(Handedness? handedness)
    {
        // A null handedness leaves the current station in place rather than falling back to a
        // neutral station.
        if (handedness is null)
        {
            Log.Model.Debug("Staying on current station (handedness unknown)");
            return;
        }

        var stations = _stations.Items.ToList();
        // Candidates are tried in four tiers: matching handedness and Ready, then matching
        // handedness and neither Blocked nor Incomplete, then a handedness-neutral Ready station,
        // then any neutral station. Example: for Left with a Left station that is Blocked and a
        // neutral Ready station, the neutral one is chosen.
        var targetStation = stations.FirstOrDefault(s => s.Handedness == handedness && s.Readiness == StationReadiness.Ready)
            ?? stations.FirstOrDefault(s => s.Handedness == handedness && s.Readiness != StationReadiness.Blocked && s.Readiness != StationReadiness.Incomplete)
            ?? stations.FirstOrDefault(s => s.Handedness is null && s.Readiness == StationReadiness.Ready)
            ?? stations.FirstOrDefault(s => s.Handedness is null);

        if (targetStation is null || targetStation.Id == _activeStation.Value?.Id)
            return;

        Log.Model.Info(Fmt($"Auto-switching to station '{targetStation.Name}' for handedness {handedness}"));
        // The station's own player is not republished through _activeStudentService on this path,
        // since publishStationPlayer is false.
        SetActiveStationInternal(targetStation.Id, switchReason: $"Player handedness ({handedness}): switched to '{targetStation.Name}'", publishStationPlayer: false);
    }

    private void SetActiveStationInternal(Guid stationId, string? switchReason = null, bool publishStationPlayer = true)
    {
        // Interlocked prevents concurrent auto-switch events from both winning.
        if (Interlocked.CompareExchange(ref _isSwitchingStation, 1, 0) != 0) return;
        try
        {

        // While a capture is Busy the switch is refused with a warning, so the station never
        // changes under a running capture.
        if (_captureModel.Value.CurrentState.Latest() == CaptureModelState.Busy)
        {
            Log.Model.Warn("Rejecting auto station switch during active capture");
            return;
        }

        var station = _stations.Items.FirstOrDefault(s => s.Id == stationId);
        // An unknown id or the station that is already active is a silent no-op, with no error
        // published.
        if (station is null || station.Id == _activeStation.Value?.Id) return;

        if (station.Readiness is StationReadiness.Blocked or StationReadiness.Incomplete)
        {
            var reason = $"Cannot switch — '{station.Name}' is not ready. Check the Station indicator for details.";
            Log.Model.Warn(Fmt($"Pre-switch validation failed: {reason}"));
            // The reason goes to _switchTransitionError so observers can show why the switch was
            // refused; nothing else changes.
            _switchTransitionError.OnNext(reason);
            return;
        }

        // The snapshot is taken only after every check passes, so a refused switch leaves the
        // earlier revert target as it was. With no prior station, Guid.Empty is stored and a later
        // revert does nothing.
        _preSwitchStationId = _activeStation.Value?.Id ?? Guid.Empty;
        _preSwitchOverrideActive = _isOverrideActive.Value;
        _preSwitchLastSwitchReason = _lastSwitchReason.Value;

        BeginSwitchTransition(station.Name);

        _activeStation.OnNext(station);
        _stationSettings.ActiveStationId = stationId;
        // The new id is written to settings and saved at once, so the choice survives a restart.
        _stationSettings.Save();
        _lastSwitchReason.OnNext(switchReason ?? $"Auto: switched to '{station.Name}'");
        _eventLog.Log(StationEventType.AutoSwitch, $"Auto-switch to '{station.Name}'");

        // A Station owns its player: switching stations carries its
        // `ActivePlayer` along. Every switch funnels here, so `_activeStudentService`
        // is the single place the new station's player gets published — the
        // data-entry player thus follows the station, including its first one.
        if (publishStationPlayer && station.ActivePlayer is { } stationPlayer)
            _activeStudentService.ChangeActiveStudent(stationPlayer.Id, false);

        Log.Model.Info(Fmt($"Active station set to '{station.Name}' ({stationId}) [auto]"));

        }
        finally
        {
            // Runs on every exit, including the early returns, so the guard is always released and
            // later switches are not blocked.
            Interlocked.Exchange(ref _isSwitchingStation, 0);
        }
    }

    // --- IStationCommands implementation ---

    public void AssignPlayerToStation(Guid stationId, Student player)
    {
        // Any other station holding this player loses it first, so a player sits on one station at
        // a time.
        ArgumentNullException.ThrowIfNull(player);

        // Remove player from any other station first
        foreach (var s in _stations.Items)
        {
            if (s.Id != stationId && s.ActivePlayer?.Id == player.Id)
            {
                s.ActivePlayer = null;
                Log.Model.Debug(Fmt($"Removed player '{player.FirstName} {player.LastName}' from station '{s.Name}'"));
            }
        }

        var station = _stations.Items.FirstOrDefault(s => s.Id == stationId);
        if (station is null)
        {
            // An unknown station id is logged and ignored.
            Log.Model.Warn(Fmt($"Station {stationId} not found, ignoring AssignPlayerToStation"));
            return;
        }

        station.ActivePlayer = player;
        // Observers are notified after the assignment so they see the new player on this station.
        NotifyStateChanged();
        Log.Model.Info(Fmt($"Assigned player '{player.FirstName} {player.LastName}' to station '{station.Name}'"));
    }

    public void ClearStationPlayer(Guid stationId)
    {
        var station = _stations.Items.FirstOrDefault(s => s.Id == stationId);
        if (station is null) return;

        station.ActivePlayer = null;
        NotifyStateChanged();
        Log.Model.Info(Fmt($"Cleared player from station '{station.Name}'"));
    }

    public bool IsPlayerAssignedToStation(int studentId, Guid? excludeStationId = null)
    {
        // excludeStationId lets a caller ask whether the player is held by some station other than
        // the given one; a null value checks every station.
        return _stations.Items.Any(s =>
            s.Id != excludeStationId &&
            s.ActivePlayer?.Id == studentId);
    }

    // --- Player-first station switching ---

    public void RotatePlayerOnStation(Guid stationId)
    {
        var station = _stations.Items.FirstOrDefault(s => s.Id == stationId);
        if (station is null) return;

        var group = _activeStudentService.ActiveStudentGroup;
        // Rotation needs an active group with at least one student; otherwise nothing changes.
        if (group?.Students is null || group.Students.Count == 0)
        {
            Log.Model.Debug("No active group for player rotation");
            return;
        }

        // Find next student in roster
        var roster = group.Students.ToList();
        // A station with no player, or whose player is not in the roster, gets index -1, so
        // rotation starts at the first student.
        var currentIndex = station.ActivePlayer is not null
            ? roster.FindIndex(s => s.Id == station.ActivePlayer.Id)
            : -1;

        // The index wraps around the roster. Example: with 3 students and the current one at index
        // 2, (2 + 1) % 3 gives 0, the first student.
        var nextIndex = (currentIndex + 1) % roster.Count;
        var nextStudent = roster[nextIndex];

        AssignPlayerToStation(stationId, nextStudent);

        // If this is the active station, update the active student
        if (_activeStation.Value?.Id == stationId)
        {
            // _isRotatingPlayer is raised only for the length of the ChangeActiveStudent call and
            // is reset in finally even if that call throws.
            _isRotatingPlayer = true;
            try
            {
                _activeStudentService.ChangeActiveStudent(nextStudent.Id, false);
            }
            finally
            {
                _isRotatingPlayer = false;
            }
        }

        Log.Model.Info(Fmt($"Rotated player on station '{station.Name}' to '{nextStudent.FirstName} {nextStudent.LastName}'"));
    }

    public void SwapPlayersBetweenStations(Guid stationA, Guid stationB)
    {
        var a = _stations.Items.FirstOrDefault(s => s.Id == stationA);
        var b = _stations.Items.FirstOrDefault(s => s.Id == stationB);
        if (a is null || b is null) return;

        var playerA = a.ActivePlayer;
        var playerB = b.ActivePlayer;
        // The two players are exchanged directly, and either may be null, which leaves the other
        // station empty.
        a.ActivePlayer = playerB;
        b.ActivePlayer = playerA;

        // Update active student context if either station is active
        var activeStation = _activeStation.Value;
        // The active student is set from whatever player the active station holds after the swap.
        if (activeStation?.ActivePlayer is not null)
        {
            _activeStudentService.ChangeActiveStudent(activeStation.ActivePlayer.Id, false);
        }

        Log.Model.Info(Fmt($"Swapped players between stations '{a.Name}' and '{b.Name}'"));
        NotifyStateChanged();
    }

    // --- Hookup ---

    internal void InitializeWorkModelHookup()
    {
        lock (_workModelLock)
        {
            // Taking the lock and checking both fields makes this idempotent and stops a hookup
            // after disposal, so TakeOpened is subscribed at most once.
            if (_isDisposed || _resolvedWorkModel != null) return;
            _resolvedWorkModel = _workModelLazy.Value;
            _resolvedWorkModel.TakeOpened += OnTakeOpened;
        }
    }

    private void OnTakeOpened(TakeOpenedEventArgs args)
    {
        // Takes opened outside multi-station mode do not change the station.
        if (_isMultiStationMode.Value is false) return;

        var stationId = args.Take.StationId;
        // A take whose StationId is null or names no current station leaves the active station as
        // it is.
        if (stationId.HasValue && _stations.Items.Any(s => s.Id == stationId.Value))
        {
            Log.Model.Info(Fmt($"Auto-selecting station for playback take (StationId={stationId.Value})"));
            SetActiveStation(stationId.Value);
        }
    }

    // --- Configuration ---

    public void ApplyConfiguration(StationConfiguration configuration)
    {
        // Only an unchanged Dual setting is skipped; choosing a single-station configuration
        // reapplies its defaults each time.
        if (configuration == StationConfiguration.Dual && _stationSettings.Configuration == configuration)
        {
            Log.Model.Debug(Fmt($"ApplyConfiguration: already in {configuration}, skipping"));
            return;
        }

        _stationSettings.Configuration = configuration;

        if (configuration == StationConfiguration.Dual)
        {
            _stationSettings.SwitchMode = StationSwitchMode.Automatic;
            _stationSettings.IsMultiStationUserEnabled = true;
            _isMultiStationUserEnabled.OnNext(true);

            NormalizeDualHandednessStations();
        }
        else
        {
            _stationSettings.SwitchMode = StationSwitchMode.Manual;
            _stationSettings.IsMultiStationUserEnabled = false;
            _isMultiStationUserEnabled.OnNext(false);

            // Select station matching handedness
            var targetStation = _stations.Items.FirstOrDefault(s => s.Handedness == Handedness.Right);
            if (targetStation is not null)
            {
                _activeStation.OnNext(targetStation);
                _stationSettings.ActiveStationId = targetStation.Id;
            }

            _stationSettings.Save();
        }

        Log.Model.Info(Fmt($"Applied station configuration: {configuration}"));
    }

    private bool RepairPlatesHeldByTwoStations()
    {
        // Device identifiers are grouped case-insensitively, so differently cased ids count as the
        // same plate.
        var holders = new Dictionary<string, List<IStation>>(StringComparer.OrdinalIgnoreCase);
        foreach (var station in _stations.Items)
        {
            foreach (var slot in station.ForcePlateSlots)
            {
                if (!holders.TryGetValue(slot.DeviceIdentifier, out var list))
                    holders[slot.DeviceIdentifier] = list = [];
                list.Add(station);
            }
        }

        var repaired = false;
        foreach (var (deviceId, stations) in holders)
        {
            // Plates held by one station need no repair.
            if (stations.Count < 2) continue;
            var canonical = stations
                .Where(s => s.ForcePlateSlots.Any(slot =>
                    string.Equals(slot.DeviceIdentifier, deviceId, StringComparison.OrdinalIgnoreCase)
                    && slot.Source != PlateSlotSource.Migration))
                .ToList();
            // A repair happens only when exactly one holder has a non-Migration slot for the
            // plate. Example: station A holds it manually and station B through Migration, so B
            // loses it; if A and B both hold it manually, nothing is removed.
            if (canonical.Count != 1) continue;

            foreach (var station in stations)
            {
                if (station == canonical[0]) continue;
                station.UnassignForcePlate(deviceId);
                repaired = true;
                Log.Model.Warn(
                    $"Removed migration-created plate {deviceId} from station '{station.Name}': " +
                    $"station '{canonical[0].Name}' holds it, and a device on two stations makes " +
                    $"the capture routing plan ambiguous for both");
            }
        }

        // True when any plate was removed.
        return repaired;
    }

    /// <summary>
    /// Returns branding-aware default station names when none are defined.
    /// </summary>
    private (string Left, string Right) DefaultStationNames()
    {
        // Without branding flags the batter's box names are used as a fallback.
        if (_brandingFlags is null)
        {
            Log.Model.Warn("No branding flags available when naming stations; using batter's box names");
            return ("RHB Box", "LHB Box");
        }
        // Baseball or Softball branding selects the batter's box names; other branding selects the
        // handedness names, with Left and Right returned in that order.
        return _brandingFlags.Baseball.Value || _brandingFlags.Softball.Value
            ? ("RHB Box", "LHB Box")
            : ("Right-Handed", "Left-Handed");
    }
}
