/*
 * Turns per-station hardware health into stored readiness, log and event entries, automatic
 * failover of the active station, and a flag that is set when every reported station is degraded
 * or unhealthy. Helper checks compare a station's assigned force plate and pressure pad
 * identifiers, case-insensitively, with the devices the device models currently list, to find
 * force plate type mismatches, uncalibrated devices and pressure pads whose definition file is not
 * loaded. Position states are built slot by slot, force plates first, either from a live station
 * or from a snapshot. Health summaries count those positions. The calibration staleness check
 * pairs the stored calibration snapshot with a threshold taken from the station settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using MotionCatalyst.Logging;
using DynamicData;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using TelnoRen.Model.Collect;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Station
{
	/// <summary>
	/// Station model implementation. Manages a collection of stations,
	/// each consisting of device assignments and a calibration snapshot.
	/// </summary>
	public sealed partial class StationModel : IStationModel, IStationDirectory, IStationCommands, IStationHardwareStore, IDisposable
	{
		/// <summary>
		/// Takes the active station once, before the loop, so that every state in the batch is
		/// compared with the same active station. Readiness is written to each concrete Station
		/// even when it has not changed, but logging and events happen only on a transition. States
		/// whose station id is not in the collection, or whose item is not a Station, are skipped.
		/// </summary>
		private void ApplyReadinessSideEffects(ImmutableArray<StationState> states)
		{
			var activeStation = _activeStation.Value;
			bool activeStationDegraded = false;

			foreach (var state in states)
			{
				var stationItem = _stations.Items.FirstOrDefault(s => s.Id == state.StationId);
				if (stationItem is not Station mutableStation) continue;

				var newReadiness = state.Health.Readiness;
				var prevReadiness = mutableStation.Readiness;
				mutableStation.Readiness = newReadiness;

				// Stores first, then compares, so a repeated state such as Degraded followed by
				// Degraded writes the value again but produces no second warning.
				if (prevReadiness == newReadiness) continue;

				switch (newReadiness)
				{
					case StationReadiness.Degraded:
						Log.Model.Warn($"Station '{stationItem.Name}' degraded: {state.Health.ConnectedCount}/{state.Health.TotalPositions} devices connected");
						_eventLog.Log(StationEventType.StationHardwareDegraded,
							$"Station '{stationItem.Name}' degraded: {state.Health.ConnectedCount}/{state.Health.TotalPositions} devices connected");
						// Only the active station's drop to Degraded or Unhealthy can trigger the
						// failover below. Other stations are only logged.
						if (activeStation is not null && stationItem.Id == activeStation.Id)
							activeStationDegraded = true;
						break;

					case StationReadiness.Ready:
						// A move to Ready is logged as a recovery only when the previous readiness
						// was Degraded or Unhealthy. Any other previous value produces no entry.
						if (prevReadiness is StationReadiness.Degraded or StationReadiness.Unhealthy)
						{
							Log.Model.Info($"Station '{stationItem.Name}' recovered to Ready");
							_eventLog.Log(StationEventType.StationHardwareDegraded,
								$"Station '{stationItem.Name}' recovered to Ready");
						}
						break;

					case StationReadiness.Unhealthy:
						Log.Model.Warn($"Station '{stationItem.Name}' disconnected: 0/{state.Health.TotalPositions} devices connected");
						_eventLog.Log(StationEventType.StationHardwareDegraded,
							$"Station '{stationItem.Name}' disconnected");
						if (activeStation is not null && stationItem.Id == activeStation.Id)
							activeStationDegraded = true;
						break;
				}
			}

			// Multi-station failover when the active station is degraded or disconnected
			if (activeStationDegraded && _isMultiStationMode.Value && !_isSwitchingStationObs.Value)
			{
				// Candidates are read after this batch has updated readiness, so a station
				// reported Ready in the same batch can be chosen. The first match in collection
				// order wins, and any readiness other than Unhealthy or Degraded qualifies.
				// Failover is skipped when multi-station mode is off or a switch is already in
				// progress.
				var betterStation = _stations.Items.FirstOrDefault(s =>
					s.Id != activeStation!.Id && s.Readiness is not (StationReadiness.Unhealthy or StationReadiness.Degraded));

				if (betterStation is not null)
				{
					Log.Model.Info($"Active station degraded — auto-switching to station '{betterStation.Name}' ({betterStation.Readiness})");
					SetActiveStationInternal(betterStation.Id,
						$"Hardware degraded: switched from '{activeStation!.Name}' to '{betterStation.Name}'", publishStationPlayer: true);
				}
				else
				{
					Log.Model.Warn($"Active station '{activeStation!.Name}' degraded but no better alternative available");
				}
			}

			// An empty batch yields false. Degraded counts as unhealthy here, so three stations
			// reported Degraded, Unhealthy and Degraded publish true.
			bool allUnhealthy = states.Length > 0 && states.All(s =>
				s.Health.Readiness is StationReadiness.Unhealthy or StationReadiness.Degraded);
			_allStationsUnhealthy.OnNext(allUnhealthy);
		}

		/// <summary>
		/// Checks whether the station's assigned positions use force plates of a different type
		/// than configured for its sensor plate version.
		/// </summary>
		private bool HasDeviceTypeMismatch(IStation station)
		{
			// An unknown version number, or a version without force plate configuration, returns
			// false, and the comparison is skipped.
			var version = SensorPlateVersions.TryGetFromVersionNumber(station.SensorPlateVersion);
			if (version?.ForcePlate is not { } forcePlateConfig)
				return false;

			var expectedType = forcePlateConfig.MeasurementDeviceType;

			// Get the force plate identifiers referenced by this station's assigned positions
			var assignedIds = station.ForcePlateSlots
				.Where(s => s.DeviceIdentifier is not null)
				.Select(s => s.DeviceIdentifier!)
				.ToHashSet(StringComparer.OrdinalIgnoreCase);

			// When no slot has an identifier, every listed force plate is checked. For example,
			// with no assignments and two listed plates of which one has another type, the result
			// is true.
			var connectedPlates = _forcePlateDevicesModel.Devices.Items.ToList();
			var relevantPlates = assignedIds.Count > 0
				? connectedPlates.Where(fp => assignedIds.Contains(fp.Identifier.ToStringId())).ToList()
				: connectedPlates;

			// No matching listed plate means there is nothing to compare, which is reported as no
			// mismatch rather than as an error.
			if (relevantPlates.Count == 0)
				return false;

			return relevantPlates.Any(fp => fp.Identifier.Type != expectedType);
		}

		/// <summary>
		/// Returns the ids of assigned devices that are currently listed and report NotCalibrated.
		/// Assigned devices that are not listed, and listed devices that are not assigned, never
		/// appear in the result.
		/// </summary>
		private ImmutableArray<string> GetUncalibratedDeviceIds(IStation station)
		{
			var assignedIds = station.ForcePlateIdentifiers
				.Concat(station.PressurePadIdentifiers)
				.ToHashSet(StringComparer.OrdinalIgnoreCase);

			if (assignedIds.Count == 0)
				return ImmutableArray<string>.Empty;

			// Force plates are cast directly to the calibration interface, while pressure pads use
			// a type test, so pads without calibration support become null and are filtered out
			// below.
			var calibratableDevices = _forcePlateDevicesModel.Devices.Items
				.Select(fp => (Id: fp.Identifier.ToStringId(), Calibratable: (IHardwareDeviceCalibrate?)fp))
				.Concat(_pressurePadDevicesModel.Devices.Items
					.Select(pp => (Id: pp.Identifier.ToStringId(), Calibratable: pp as IHardwareDeviceCalibrate)));

			return calibratableDevices
				.Where(d => d.Calibratable is not null && assignedIds.Contains(d.Id))
				.Where(d => HardwareDeviceCalibration.GetCalibrationState(d.Calibratable!)
				            is HardwareDeviceCalibrationState.NotCalibrated)
				.Select(d => d.Id)
				.ToImmutableArray();
		}

		/// <summary>
		/// Looks only at pressure pads. A station with no pad identifiers returns false without
		/// reading the device list.
		/// </summary>
		private bool HasMissingCalibrationFiles(IStation station)
		{
			var ppIds = station.PressurePadIdentifiers;
			if (ppIds.Count == 0)
				return false;

			// Pads that do not support definition files never count as missing, even if nothing is
			// loaded.
			return _pressurePadDevicesModel.Devices.Items
				.Where(pp => ppIds.Contains(pp.Identifier.ToStringId(), StringComparer.OrdinalIgnoreCase))
				.Any(pp => pp.IsDefinitionFileSupported && !pp.IsDefinitionFileLoaded);
		}

		/// <summary>
		/// Produces one position per slot, force plates first and then pressure pads. Connection
		/// state is Unassigned when the slot has no identifier, Connected when the identifier is in
		/// the given set, and Offline otherwise.
		/// </summary>
		private static ImmutableArray<PositionState> BuildPositionStates(
			IStation station, HashSet<string> connectedDeviceIds)
		{
			var forcePlateSlots = station.ForcePlateSlots;
			var pressurePadSlots = station.PressurePadSlots;
			int total = forcePlateSlots.Count + pressurePadSlots.Count;
			if (total == 0)
				return ImmutableArray<PositionState>.Empty;

			// The capacity equals the exact number of slots added below, which MoveToImmutable
			// requires. Adding fewer or more items would make that call throw.
			var builder = ImmutableArray.CreateBuilder<PositionState>(total);

			foreach (var slot in forcePlateSlots)
			{
				bool connected = slot.DeviceIdentifier is not null && connectedDeviceIds.Contains(slot.DeviceIdentifier);
				var cs = slot.DeviceIdentifier is null
					? DeviceConnectionState.Unassigned
					: connected
						? DeviceConnectionState.Connected
						: DeviceConnectionState.Offline;

				// A missing layout position becomes Guid.Empty and a missing confidence becomes
				// Derived. The display name is left null.
				builder.Add(new PositionState
				{
					LayoutPositionId = slot.LayoutPositionId ?? Guid.Empty,
					PositionName = slot.PositionName,
					DeviceIdentifier = slot.DeviceIdentifier,
					DeviceDisplayName = null,
					ConnectionState = cs,
					AssignmentSource = slot.Source,
					Confidence = slot.Confidence ?? AutoAssignConfidence.Derived
				});
			}

			foreach (var slot in pressurePadSlots)
			{
				bool connected = slot.DeviceIdentifier is not null && connectedDeviceIds.Contains(slot.DeviceIdentifier);
				var cs = slot.DeviceIdentifier is null
					? DeviceConnectionState.Unassigned
					: connected
						? DeviceConnectionState.Connected
						: DeviceConnectionState.Offline;

				builder.Add(new PositionState
				{
					LayoutPositionId = slot.LayoutPositionId ?? Guid.Empty,
					PositionName = slot.PositionName,
					DeviceIdentifier = slot.DeviceIdentifier,
					DeviceDisplayName = null,
					ConnectionState = cs,
					AssignmentSource = slot.Source,
					Confidence = slot.Confidence ?? AutoAssignConfidence.Derived
				});
			}

			return builder.MoveToImmutable();
		}

		/// <summary>
		/// Builds position states from a station snapshot and a set of connected device ids.
		/// </summary>
		private static ImmutableArray<PositionState> BuildPositionStatesFromSnapshot(
			StationSnapshot snapshot, ImmutableHashSet<string> allConnectedIds)
		{
			// Same ordering and capacity rule as the live version, built from the snapshot's slot
			// arrays with the shared per-slot builder.
			int total = snapshot.ForcePlateSlots.Length + snapshot.PressurePadSlots.Length;
			if (total == 0) return ImmutableArray<PositionState>.Empty;

			var builder = ImmutableArray.CreateBuilder<PositionState>(total);

			foreach (var slot in snapshot.ForcePlateSlots)
				builder.Add(BuildSlotPositionState(slot, allConnectedIds));

			foreach (var slot in snapshot.PressurePadSlots)
				builder.Add(BuildSlotPositionState(slot, allConnectedIds));

			return builder.MoveToImmutable();
		}

		private static PositionState BuildSlotPositionState(
			PlateSlotAssignment slot, ImmutableHashSet<string> allConnectedIds)
		{
			// Membership in allConnectedIds decides between Connected and Offline. A null
			// identifier is always Unassigned.
			bool connected = slot.DeviceIdentifier is not null && allConnectedIds.Contains(slot.DeviceIdentifier);
			var cs = slot.DeviceIdentifier is null
				? DeviceConnectionState.Unassigned
				: connected
					? DeviceConnectionState.Connected
					: DeviceConnectionState.Offline;

			return new PositionState
			{
				LayoutPositionId = slot.LayoutPositionId ?? Guid.Empty,
				PositionName = slot.PositionName,
				DeviceIdentifier = slot.DeviceIdentifier,
				DeviceDisplayName = null,
				ConnectionState = cs,
				AssignmentSource = slot.Source,
				Confidence = slot.Confidence ?? AutoAssignConfidence.Derived
			};
		}

		/// <summary>
		/// Copies the readiness already stored on the station instead of deriving it. Only the
		/// counts come from the positions.
		/// </summary>
		private static StationHealthSummary BuildHealthSummary(IStation station, ImmutableArray<PositionState> positions)
		{
			int connected = positions.Count(p => p.ConnectionState == DeviceConnectionState.Connected);
			int offline = positions.Count(p => p.ConnectionState == DeviceConnectionState.Offline);
			// Counting unassigned by a null identifier matches the Unassigned state, so connected,
			// offline and unassigned add up to the total.
			int unassigned = positions.Count(p => p.DeviceIdentifier is null);

			return new StationHealthSummary
			{
				Readiness = station.Readiness,
				ConnectedCount = connected,
				TotalPositions = positions.Length,
				OfflineCount = offline,
				UnassignedCount = unassigned
			};
		}

		/// <summary>
		/// Builds a fallback <see cref="StationHealthSummary"/> from a snapshot.
		/// Computes readiness from hardware presence only.
		/// Non-positional sensor plates always resolve to <see cref="StationReadiness.Ready"/>
		/// regardless of how many sensor plates are connected.
		/// </summary>
		private static StationHealthSummary BuildHealthSummaryFromSnapshot(
			StationSnapshot snapshot, ImmutableArray<PositionState> positions, SensorPlateParticipation participation)
		{
			int connected = positions.Count(p => p.ConnectionState == DeviceConnectionState.Connected);
			int offline = positions.Count(p => p.ConnectionState == DeviceConnectionState.Offline);
			int unassigned = positions.Count(p => p.DeviceIdentifier is null);

			StationReadiness readiness;

			if (participation == TelnoRen.Model.Interfaces.Station.SensorPlateParticipation.NonPositional)
			{
				// Sensor plates are non-positional: the plate count never drives readiness.
				readiness = StationReadiness.Ready;
			}
			else
			{
				// For positional participation, readiness compares connected positions with the
				// combined identifier count. For example, with three identifiers, two connected
				// gives Degraded, zero gives Unhealthy and three gives Ready. A snapshot with no
				// identifiers is Unhealthy.
				var allDeviceIds = snapshot.ForcePlateIdentifiers.AddRange(snapshot.PressurePadIdentifiers);
				if (allDeviceIds.Length == 0)
					readiness = StationReadiness.Unhealthy;
				else if (connected == 0)
					readiness = StationReadiness.Unhealthy;
				else if (connected < allDeviceIds.Length)
					readiness = StationReadiness.Degraded;
				else
					readiness = StationReadiness.Ready;
			}

			return new StationHealthSummary
			{
				Readiness = readiness,
				ConnectedCount = connected,
				TotalPositions = positions.Length,
				OfflineCount = offline,
				UnassignedCount = unassigned
			};
		}

		/// <summary>
		/// Returns the evaluator's staleness result together with the snapshot's calibration time.
		/// The time is null when the store has no snapshot for the station.
		/// </summary>
		private (CalibrationStaleness, DateTimeOffset?) EvaluateCalibrationStaleness(IStation station)
		{
			var snapshot = _calibrationSnapshotStore.Get(station.Id);
			var configuredDevices = station.ForcePlateIdentifiers
				.Concat(station.PressurePadIdentifiers)
				.ToList();
			// The threshold is converted from hours in the settings, and the current time comes
			// from _timeProvider rather than directly from the system clock.
			var result = CalibrationStalenessEvaluator.Evaluate(
				snapshot,
				configuredDevices,
				TimeSpan.FromHours(_stationSettings.StaleCalibrationThresholdHours),
				_timeProvider.GetUtcNow().UtcDateTime);
			// CalibratedAtUtc is wrapped with a zero offset, so the returned value is always
			// expressed in UTC.
			var calibratedAt = snapshot is not null
				? (DateTimeOffset?)new DateTimeOffset(snapshot.CalibratedAtUtc, TimeSpan.Zero)
				: null;
			return (result, calibratedAt);
		}
	}
}
