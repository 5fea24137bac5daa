namespace TelnoRen.Model.Station;

using DynamicData;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Station;
using System.Reactive.Linq;
using System.Reactive.Subjects;

/// <summary>
/// Main model for managing station settings and coordinating device management.
/// </summary>
public sealed partial class StationModel : IStationModel, IStationDirectory, IStationCommands, IStationHardwareStore, IDisposable
{
    /// <summary>
    /// Reduces the station list to exactly one right and one left station, right first, carries
    /// plates and plate configuration across, makes sure the active station is one of the pair,
    /// then saves.
    /// </summary>
    private void NormalizeDualHandednessStations()
    {
        // Find left and right stations based on handedness
        IStation? leftStation = null;
        IStation? rightStation = null;

        // Also find a surviving left station for plate migration, even before edit
        var survivingLeftStation = _stations.Items.FirstOrDefault(s => s.Handedness == Handedness.Left);

        // Collect all plate slots from stations before modification
        var allSlots = new List<PlateSlotAssignment>();

        // Collect persisted plate configuration (SensorPlateVersion + DeviceLayoutId) from
        // whatever stations exist BEFORE they are edited below.
        var persistedVersions = new List<int>();
        // Versions and layout ids are read before the edit, while they still belong to the
        // stations that are about to be removed, so the installation configuration can be copied
        // onto the new pair afterwards.
        var persistedLayoutIds = new List<Guid>();

        // All persisted plate configuration stations (via IStation interface)
        foreach (var station in _stations.Items)
        {
            persistedVersions.Add(station.SensorPlateVersion);
            persistedLayoutIds.Add(station.DeviceLayoutId);
            allSlots.AddRange(station.ForcePlateSlots);
        }

        // Finding, creating, pruning, ordering and migrating all happen inside one Edit, so
        // subscribers see a single change set rather than each intermediate step.
        _stations.Edit(list =>
        {
            // Find left and right stations within the edit
            leftStation = list.FirstOrDefault(s => s.Handedness == Handedness.Left);
            rightStation = list.FirstOrDefault(s => s.Handedness == Handedness.Right);

            // Create missing stations if needed
            if (rightStation == null)
            {
                var setting = new StationSetting { Name = DefaultStationNames().Item1, Handedness = Handedness.Right };
                rightStation = new Station(setting);
                list.Add(rightStation);
            }

            if (leftStation == null)
            {
                var setting = new StationSetting { Name = DefaultStationNames().Item2, Handedness = Handedness.Left };
                leftStation = new Station(setting);
                list.Add(leftStation);
            }

            // Replace all stations with exactly left and right
            // Remove any extra stations
            var extraStations = list.Where(s => s.Id != leftStation.Id && s.Id != rightStation.Id).ToList();
            foreach (var extra in extraStations)
            {
                list.Remove(extra);
                Log.Model.Warn($"Removed extra station '{extra.Name}' during dual handedness normalization");
            }

            // Ensure right is first, left is second
            var rightIndex = list.IndexOf(rightStation);
            var leftIndex = list.IndexOf(leftStation);
            if (leftIndex < rightIndex)
            {
                // Moves the right station up to the left one's slot so right ends up before left;
                // when right is already ahead nothing moves.
                list.Move(rightIndex, leftIndex);
            }

            // Migrate orphaned plates to the right station
            // If right station has no plates but we collected plates from stations, assign them all
            if (rightStation.ForcePlateSlots.Count == 0 && allSlots.Count > 0)
            {
                var existingDevices = new HashSet<string>(
                    survivingLeftStation?.ForcePlateSlots.Select(s => s.DeviceIdentifier) ?? Enumerable.Empty<string>(),
                    StringComparer.OrdinalIgnoreCase);

                var migratedCount = 0;
                foreach (var slot in allSlots)
                {
                    // HashSet.Add returns false for a duplicate, so each device identifier is
                    // migrated at most once, compared without regard to case, and devices already
                    // on the surviving left station are skipped.
                    if (existingDevices.Add(slot.DeviceIdentifier))
                    {
                        // Don't preserve LayoutPositionId - the old layout doesn't apply
                        // when splitting to a new station.
                        rightStation.AssignForcePlateToSlot(slot with
                        {
                            LayoutPositionId = null,
                            Source = PlateSlotSource.Migration,
                            AssignedAtUtc = _timeProvider.GetUtcNow().UtcDateTime
                        });
                        migratedCount++;
                    }
                }

                Log.Model.Info(
                    $"Migrated {migratedCount} plate assignments to '{rightStation.Name}' during dual handedness normalization");
            }
        });

        // Normalize plate configuration after stations are edited, restoring the installation
        // plate configuration where available.
        AdoptInstallationPlateConfiguration(persistedVersions, persistedLayoutIds, rightStation!, leftStation!);

        // Ensure active station is valid (one of the left/right stations)
        var currentActive = _activeStation.Value;
        // With nothing active, the persisted id is honoured only when it matches one of the pair;
        // any other id, including Guid.Empty, selects the right station.
        if (currentActive == null)
        {
            // Use persisted ActiveStationId if valid, otherwise fall back to right station
            var active = _stationSettings.ActiveStationId == leftStation!.Id ? leftStation
                : _stationSettings.ActiveStationId == rightStation!.Id ? rightStation
                : rightStation!;
            _activeStation.OnNext(active);
            _stationSettings.ActiveStationId = active.Id;
        }
        else if (currentActive.Id != leftStation!.Id && currentActive.Id != rightStation!.Id)
        {
            _activeStation.OnNext(rightStation!);
            _stationSettings.ActiveStationId = rightStation!.Id;
        }

        SaveStations();
    }

    /// <summary>
    /// Normalizes the plate configuration onto the dual-handedness pair so the installation
    /// configuration survives the single→dual transition.
    ///
    /// Handled identically for BOTH stations:
    /// <list type="bullet">
    ///   <item><description>Station already has a configuration — left untouched.</description></item>
    ///   <item><description>Station is empty and the installation (persisted) carried one —
    ///     adopt the installation values.</description></item>
    /// </list>
    /// The hardware plates themselves (<c>ForcePlateSlots</c>) are migrated upstream by the
    /// caller; this only concerns the plate configuration metadata.
    /// </summary>
    /// <param name="persistedVersions">Plate versions persisted before normalization (first non-zero wins).</param>
    /// <param name="persistedLayoutIds">Layout IDs persisted before normalization (first valid one for the version wins).</param>
    private void AdoptInstallationPlateConfiguration(
        IReadOnlyList<int> persistedVersions,
        IReadOnlyList<Guid> persistedLayoutIds,
        IStation rightStation,
        IStation leftStation)
    {
        // Installation values: first non-zero / non-empty persisted value.
        var persistedVersionNumber = persistedVersions.FirstOrDefault(v => v != 0);
        // The version is the first non-zero entry, so with versions [0, 3, 5] it is 3; when all
        // are zero the lookup gets 0 and the layout id ends up empty.
        var persistedLayoutId = ResolveLayoutIdForVersion(
            SensorPlateVersions.TryGetFromVersionNumber(persistedVersionNumber), persistedLayoutIds);

        // Both fields are filled independently and only when unset, so a station's own version or
        // layout is never overwritten.
        foreach (var station in new[] { rightStation, leftStation })
        {
            // Adopt whichever field is still unbound, independently, when the installation
            // has a known value for it.
            if (station.SensorPlateVersion == 0 && persistedVersionNumber != 0)
            {
                station.SensorPlateVersion = persistedVersionNumber;
                Log.Model.Info(
                    $"Station '{station.Name}' had no sensor plate version; adopted the " +
                    $"installation version {persistedVersionNumber} during dual handedness normalization");
            }

            if (station.DeviceLayoutId == Guid.Empty && persistedLayoutId != Guid.Empty)
            {
                station.DeviceLayoutId = persistedLayoutId;
                Log.Model.Info(
                    $"Station '{station.Name}' had no device layout; adopted layout {persistedLayoutId} of " +
                    $"version {persistedVersionNumber} during dual handedness normalization");
            }
        }
    }

    /// <summary>
    /// Resolves the layout ID to set on two-sided normalization. Uses an existing valid layout ID
    /// from any persisted station, otherwise falls back to the first available layout ID for the version.
    /// </summary>
    private static Guid ResolveLayoutIdForVersion(ISensorPlateVersion? version, IReadOnlyList<Guid> persistedLayoutIds)
    {
        if (version is null)
        {
            return Guid.Empty;
        }

        var layoutsForVersion = version.GetDeviceLayoutIds().ToList();
        // Keeps the first persisted layout that is non-empty and belongs to this version, so a
        // layout that belonged to another plate version is never carried over.
        var preservedLayoutId = persistedLayoutIds.FirstOrDefault(id =>
            id != Guid.Empty && layoutsForVersion.Any(l => l.ID == id));

        if (preservedLayoutId != Guid.Empty)
        {
            return preservedLayoutId;
        }

        // When the version has no layouts, FirstOrDefault yields the default element and its ID is
        // returned.
        return layoutsForVersion.FirstOrDefault().ID;
    }

    public IStation AddStation(string? name = null)
    {
        // Stations can be added or removed only in Single configuration; in other modes the pair
        // is fixed and the first station is returned unchanged.
        if (_stationSettings.Configuration != StationConfiguration.Single)
        {
            Log.Model.Warn($"Cannot add station in {_stationSettings.Configuration} mode");
            return _stations.Items.ElementAt(0); // Return the first station
        }

        var newStation = AddStationInternal(name);
        SaveStations();
        Log.Model.Info($"Added station '{newStation.Name}' ({newStation.Id})");
        return newStation;
    }

    /// <summary>
    /// Internal method to add a station without mode checking. Used during construction.
    /// </summary>
    private Station AddStationInternal(string? name = null)
    {
        // The default name counts existing stations, so removing a station and then adding one can
        // reuse a name that is already taken.
        var stationCount = _stations.Count + 1;
        var station = new Station(new StationSetting { Name = name ?? $"Station {stationCount}" });
        _stations.Add(station);

        // If this is the first station, make it active
        if (_activeStation.Value == null)
        {
            _activeStation.OnNext(station);
            _stationSettings.ActiveStationId = station.Id;
        }

        return station;
    }

    public void RemoveStation(Guid stationId)
    {
        if (_stationSettings.Configuration != StationConfiguration.Single)
        {
            Log.Model.Warn($"Cannot remove station in {_stationSettings.Configuration} mode");
            return;
        }

        var station = _stations.Items.FirstOrDefault(s => s.Id == stationId);
        if (station == null)
        {
            return;
        }

        // Don't allow removing the last station
        if (_stations.Count <= 1)
        {
            Log.Model.Warn("Cannot remove the last station");
            return;
        }

        _stations.Remove(station);

        // If we removed the active station, switch to the first available
        if (_activeStation.Value?.Id == stationId)
        {
            var newActive = _stations.Items.FirstOrDefault();
            _activeStation.OnNext(newActive);
            _stationSettings.ActiveStationId = newActive?.Id ?? Guid.Empty;
        }

        SaveStations();
        Log.Model.Info($"Removed station '{station.Name}' ({stationId})");
    }

    private void AssignPlayerToActiveStation(Student player)
    {
        var activeStation = _activeStation.Value;
        if (activeStation == null)
        {
            return;
        }

        AssignPlayerToStation(activeStation.Id, player);
    }

    private void UpdateHandednessMismatch(Student? student, IStation? station, bool isMulti)
    {
        // Mismatch is reported only in multi mode and only when the station and the student both
        // have a handedness; every other case publishes false so no old warning stays visible.
        if (!isMulti || student == null || station == null || !station.Handedness.HasValue)
        {
            _hasHandednessMismatch.OnNext(false);
            return;
        }

        var studentHandedness = student.Handedness;
        if (!studentHandedness.HasValue)
        {
            _hasHandednessMismatch.OnNext(false);
            return;
        }

        var mismatch = station.Handedness != studentHandedness;
        _hasHandednessMismatch.OnNext(mismatch);

        if (mismatch)
        {
            Log.Model.Debug(
                $"Handedness mismatch: player is {studentHandedness} but station '{station.Name}' is {station.Handedness}");
        }
    }

    public void AssignPlateToStation(Guid stationId, string forcePlateIdentifier)
    {
        // Conflicts are checked before the station lookup, so a plate held by another station
        // throws even when stationId is unknown.
        ArgumentNullException.ThrowIfNull(forcePlateIdentifier);

        // Validate that the plate isn't assigned to another station
        if (IsDeviceAssigned(forcePlateIdentifier, excludeStationId: stationId))
        {
            var conflictingStation = _stations.Items.FirstOrDefault(s =>
                s.Id != stationId && s.ForcePlateIdentifiers.Contains(forcePlateIdentifier));
            throw new InvalidOperationException(
                $"Plate '{forcePlateIdentifier}' is already assigned to station '{conflictingStation?.Name}'");
        }

        var station = _stations.Items.FirstOrDefault(s => s.Id == stationId);
        if (station == null)
        {
            Log.Model.Warn($"Station {stationId} not found, ignoring AssignPlateToStation");
            return;
        }

        station.AssignForcePlate(forcePlateIdentifier);
        SaveStations();
        // Both notifications are raised only after saving, so subscribers always read the
        // persisted state.
        _plateAssignmentsChanged.OnNext(System.Reactive.Unit.Default);
        _manualAssignmentsChanged.OnNext(System.Reactive.Unit.Default);
        Log.Model.Info($"Assigned plate '{forcePlateIdentifier}' to station '{station.Name}'");
    }

    public void RemovePlateFromStation(Guid stationId, string forcePlateIdentifier)
    {
        var station = _stations.Items.FirstOrDefault(s => s.Id == stationId);
        if (station == null)
        {
            Log.Model.Warn($"Station {stationId} not found, ignoring RemovePlateFromStation");
            return;
        }

        station.UnassignForcePlate(forcePlateIdentifier);
        SaveStations();
        _plateAssignmentsChanged.OnNext(System.Reactive.Unit.Default);
        _manualAssignmentsChanged.OnNext(System.Reactive.Unit.Default);
        Log.Model.Info($"Removed plate '{forcePlateIdentifier}' from station '{station.Name}'");
    }

    public void ClearStationPlates(Guid stationId)
    {
        var station = _stations.Items.FirstOrDefault(s => s.Id == stationId);
        if (station == null)
        {
            return;
        }

        station.ClearForcePlates();
        station.ClearPressurePads();
        SaveStations();
        _plateAssignmentsChanged.OnNext(System.Reactive.Unit.Default);
        _manualAssignmentsChanged.OnNext(System.Reactive.Unit.Default);
        Log.Model.Info($"Cleared all plates from station '{station.Name}'");
    }

    public bool IsDeviceAssigned(string deviceIdentifier, Guid? excludeStationId = null)
    {
        // A device counts as assigned when it is held either as a force plate or as a pressure
        // pad, so one identifier cannot be used as both across stations.
        return _stations.Items.Any(s =>
            (excludeStationId == null || s.Id != excludeStationId.Value) &&
            (s.ForcePlateIdentifiers.Contains(deviceIdentifier) ||
             s.PressurePadIdentifiers.Contains(deviceIdentifier)));
    }

    bool IStationHardwareStore.IsPlateAssigned(string forcePlateIdentifier, Guid? excludeStationId) =>
        IsDeviceAssigned(forcePlateIdentifier, excludeStationId);

    public bool TryGetActiveStationId(out Guid stationId)
    {
        var active = _activeStation.Value;
        if (active != null)
        {
            stationId = active.Id;
            return true;
        }

        // Fallback for single-station mode
        if (_stations.Count == 1)
        {
            stationId = _stations.Items.ElementAt(0).Id;
            return true;
        }

        stationId = Guid.Empty;
        return false;
    }

    public void AssignForcePlateToStation(Guid stationId, string deviceId, Guid? layoutPositionId = null)
    {
        // The void overloads always apply DefaultFavoring and discard the result; use the
        // WithResult variants to choose a policy or see the outcome.
        AssignDeviceToStationCore(stationId, deviceId, layoutPositionId, isPressurePad: false, AssignmentConflictPolicy.MoveWithWarning);
    }

    public AssignmentResult AssignForcePlateToStationWithResult(
        Guid stationId,
        string deviceId,
        Guid? layoutPositionId = null,
        AssignmentConflictPolicy conflictPolicy = AssignmentConflictPolicy.MoveWithWarning)
    {
        return AssignDeviceToStationCore(stationId, deviceId, layoutPositionId, isPressurePad: false, conflictPolicy);
    }

    public void AssignPressurePadToStation(Guid stationId, string deviceId, Guid? layoutPositionId = null)
    {
        AssignDeviceToStationCore(stationId, deviceId, layoutPositionId, isPressurePad: true, AssignmentConflictPolicy.MoveWithWarning);
    }

    public AssignmentResult AssignPressurePadToStationWithResult(
        Guid stationId,
        string deviceId,
        Guid? layoutPositionId = null,
        AssignmentConflictPolicy conflictPolicy = AssignmentConflictPolicy.MoveWithWarning)
    {
        return AssignDeviceToStationCore(stationId, deviceId, layoutPositionId, isPressurePad: true, conflictPolicy);
    }
}
