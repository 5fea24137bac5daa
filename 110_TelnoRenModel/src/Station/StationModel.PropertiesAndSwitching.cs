/*
 * Exposes the station model's state as read-only observables and handles the settings and station
 * switching that change it. Each setter writes its backing subject and the persisted station
 * settings, then saves. A switch goes through SetActiveStation, directly or by SwitchStation's
 * cycling, into BeginSwitchTransition. That method opens two subscriptions: one waits for the
 * capture model to report ReadyToCapture again and calls EndSwitchTransition, and the other
 * watches force plate removals and calls AbortSwitchTransition if the target loses all its plates.
 * Both end paths return early once the switching flag is false and clear it before disposing the
 * subscriptions, so only the first to run acts.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using DynamicData;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.Station;

namespace TelnoRen.Model.Station
{
	public sealed partial class StationModel : IStationModel, IStationDirectory, IStationCommands, IStationHardwareStore, IDisposable
	{
		/// <summary>
		/// Getters hand out the private subjects without their OnNext: CastToNonBlocking for state
		/// that has a current value, AsObservable for event streams such as the plate-assignment
		/// signals and switch errors.
		/// </summary>
		public IObservableList<IStation> Stations { get { return _stations; } }
		public INonBlockingObservable<IStation?> ActiveStation { get { return _activeStation.CastToNonBlocking(); } }
		public INonBlockingObservable<bool> IsMultiStationMode { get { return _isMultiStationMode.CastToNonBlocking(); } }
		public INonBlockingObservable<bool> HasHandednessMismatch { get { return _hasHandednessMismatch.CastToNonBlocking(); } }
		public INonBlockingObservable<bool> IsOverrideActive { get { return _isOverrideActive.CastToNonBlocking(); } }
		public INonBlockingObservable<bool> IsMultiStationLicensed { get { return _isMultiStationLicensed.CastToNonBlocking(); } }
		public IObservable<Unit> PlateAssignmentsChanged { get { return _plateAssignmentsChanged.AsObservable(); } }
		public IObservable<Unit> ManualAssignmentsChanged { get { return _manualAssignmentsChanged.AsObservable(); } }
		public INonBlockingObservable<string?> LastSwitchReason { get { return _lastSwitchReason.CastToNonBlocking(); } }
		public IStationEventLog EventLog { get { return _eventLog; } }

		// ── Switch status observables ──────────────────────────────────────────

		public bool IsSwitchingStation { get { return _isSwitchingStationObs.Value; } }
		/// <summary>
		/// This observable spans the whole transition until ReadyToCapture, timeout or abort. The
		/// integer _isSwitchingStation guard in SetActiveStation covers only the synchronous call.
		/// </summary>
		public INonBlockingObservable<bool> IsSwitchingStationObs { get { return _isSwitchingStationObs.CastToNonBlocking(); } }
		public INonBlockingObservable<string?> SwitchTargetName { get { return _switchTargetName.CastToNonBlocking(); } }
		public IObservable<string> SwitchTransitionError { get { return _switchTransitionError.AsObservable(); } }
		public INonBlockingObservable<bool> AllStationsUnhealthy { get { return _allStationsUnhealthy.CastToNonBlocking(); } }
		public INonBlockingObservable<StationSwitchStatus> SwitchStatus { get { return _switchStatus.CastToNonBlocking(); } }

		// ── Sensor plate participation ─────────────────────────────────────────

		public INonBlockingObservable<SensorPlateParticipation> SensorPlateParticipation => _sensorPlateParticipation.CastToNonBlocking();

		/// <summary>
		/// Emits the new value to subscribers first and then persists it. An unchanged value
		/// returns before either, so subscribers and the settings see no duplicate.
		/// </summary>
		public void SetSensorPlateParticipation(SensorPlateParticipation participation)
		{
			if (_sensorPlateParticipation.Value == participation)
			{
				return;
			}

			_sensorPlateParticipation.OnNext(participation);
			_stationSettings.SensorPlateParticipation = ToSetting(participation);
			_stationSettings.Save();

			Log.Model.Info($"Sensor plate participation set to {participation}");
		}

		/// <summary>
		/// FromSetting and ToSetting map the persisted enum and the interface enum one to one; any
		/// value other than Active or Inactive throws ArgumentOutOfRangeException rather than
		/// falling back to a default.
		/// </summary>
		private static SensorPlateParticipation FromSetting(SensorPlateParticipationSetting setting) => setting switch
		{
			SensorPlateParticipationSetting.Active => global::TelnoRen.Model.Interfaces.Station.SensorPlateParticipation.Active,
			SensorPlateParticipationSetting.Inactive => global::TelnoRen.Model.Interfaces.Station.SensorPlateParticipation.Inactive,
			_ => throw new ArgumentOutOfRangeException(nameof(setting), setting, null)
		};

		private static SensorPlateParticipationSetting ToSetting(SensorPlateParticipation participation) => participation switch
		{
			global::TelnoRen.Model.Interfaces.Station.SensorPlateParticipation.Active => SensorPlateParticipationSetting.Active,
			global::TelnoRen.Model.Interfaces.Station.SensorPlateParticipation.Inactive => SensorPlateParticipationSetting.Inactive,
			_ => throw new ArgumentOutOfRangeException(nameof(participation), participation, null)
		};

		// ── Plate distribution ──────────────────────────────────────────────────

		public INonBlockingObservable<PlateDistributionResult> DistributionState => _distributionState.CastToNonBlocking();

		// ── Plate configuration source (MC-815/MC-883) ──────────────────────────

		public INonBlockingObservable<ConfigurationSource> PlateConfigurationSource => _plateConfigurationSource.CastToNonBlocking();

		/// <summary>
		/// Unlike sensor plate participation, the setting is saved before subscribers are notified,
		/// so a subscriber reading the settings already sees the new source.
		/// </summary>
		public void SetPlateConfigurationSource(ConfigurationSource source)
		{
			if (_plateConfigurationSource.Value == source)
			{
				Log.Model.Debug($"Plate configuration source already {source}, nothing to change");
				return;
			}

			_stationSettings.PlateConfigurationSource = source;
			_stationSettings.Save();
			Log.Model.Info($"Plate configuration source set to {source}");
			_plateConfigurationSource.OnNext(source);
		}

		// ── Switch mode ───────────────────────────────────────────────────────

		public StationSwitchMode SwitchMode => _stationSettings.SwitchMode;

		/// <summary>
		/// There is no equality check, so every call saves and logs even when the mode is
		/// unchanged; nothing is emitted, and SwitchMode reads the setting directly.
		/// </summary>
		public void SetSwitchMode(StationSwitchMode mode)
		{
			_stationSettings.SwitchMode = mode;
			_stationSettings.Save();
			Log.Model.Info($"Switch mode set to {mode}");
		}

		// ── Configuration type ──────────────────────────────────────────────────

		public StationConfiguration Configuration => _stationSettings.Configuration.GetValueOrDefault();

		public bool IsMultiStationUserEnabled => _stationSettings.IsMultiStationUserEnabled;

		/// <summary>
		/// Persists the flag and emits it, then reshapes the station list. Enabling with a license
		/// tops the list up to two stations; disabling outside the SingleStation configuration
		/// collapses it to the active one. Enabling without a license changes only the flag, so the
		/// logged mode is false.
		/// </summary>
		public void SetMultiStationUserEnabled(bool enabled)
		{
			_stationSettings.IsMultiStationUserEnabled = enabled;
			_stationSettings.Save();
			_isMultiStationUserEnabled.OnNext(enabled);

			var licensed = _isMultiStationLicensed.Value;

			if (enabled && licensed && _stations.Count < 2)
			{
				// Create additional stations
				_stations.Edit(list =>
				{
					while (list.Count < 2)
					{
						// Names follow list position: with one existing station the loop adds
						// "Station 2"; with none it adds "Station 1" and "Station 2".
						int num = list.Count + 1;
						var setting = new StationSetting { Name = $"Station {num}" };
						list.Add(new Station(setting));
					}
				});

				// If no active station, select the first
				if (_activeStation.Value == null && _stations.Count > 0)
				{
					// Only when nothing is active does the first station become active, so
					// enabling multi-station does not leave the selection empty.
					var first = _stations.Items.ElementAt(0);
					_activeStation.OnNext(first);
					_stationSettings.ActiveStationId = first.Id;
				}

				SaveStations();
			}
			else if (!enabled && _stations.Count > 1 && _stationSettings.Configuration != StationConfiguration.SingleStation)
			{
				// With no active station, the first station in the list is the one kept.
				var active = _activeStation.Value ?? _stations.Items.ElementAt(0);
				_stations.Edit(list =>
				{
					// Walks backwards so each RemoveAt shifts only entries already visited;
					// walking forwards would skip the entry after each removal.
					for (int i = list.Count - 1; i >= 0; i--)
					{
						if (list[i].Id != active.Id)
						{
							list.RemoveAt(i);
						}
					}
				});
				// Re-emitting the kept station makes the fallback case visible to subscribers and
				// records its Id as the persisted active station.
				_activeStation.OnNext(active);
				_stationSettings.ActiveStationId = active.Id;
				SaveStations();
				// Listeners are told plate assignments changed because the removed stations take
				// their plate identifiers with them.
				_plateAssignmentsChanged.OnNext(Unit.Default);
				Log.Model.Info($"Collapsed to single station '{active.Name}' on multi-station disable");
			}

			Log.Model.Info($"Multi-station user enabled: {enabled} (licensed={licensed}, mode={enabled && licensed})");
		}

		// ── Station selection ─────────────────────────────────────────────────

		public void SetActiveStation(Guid stationId)
		{
			// Re-entrancy guard
			if (Interlocked.CompareExchange(ref _isSwitchingStation, 1, 0) != 0)
			{
				// CompareExchange sets the flag from 0 to 1 atomically. A second call, from
				// another thread or re-entrantly from a subscriber of the emissions below, sees 1
				// and returns. The finally block resets the flag on every exit, including the
				// early returns.
				return;
			}

			try
			{
				// Reject switch during active capture
				if (_captureModel.Value.CurrentState.Latest() == CaptureModelState.Capturing)
				{
					// A switch during Capturing is dropped with only a log entry; no status or
					// error is emitted.
					Log.Model.Warn("Rejecting station switch during active capture");
					return;
				}

				var target = _stations.Items.FirstOrDefault(s => s.Id == stationId);
				if (target == null)
				{
					Log.Model.Warn($"Station {stationId} not found, ignoring SetActiveStation");
					return;
				}

				// Ignore no-op switch (already active)
				var currentActive = _activeStation.Value;
				// Selecting the already active station is a silent no-op and does not set the
				// override.
				if (currentActive?.Id == stationId)
				{
					return;
				}

				// Pre-switch validation (MC-855): a simulator-only station has no hardware IDs
				// and has no plate signal to gate on.
				bool simulatorOnly = target.ForcePlateIdentifiers.Count == 0
									  && target.PressurePadIdentifiers.Count == 0;
				// Example: a station with one force plate id and readiness NotReady is blocked.
				// The same station with no hardware ids at all is simulator-only and passes
				// whatever its readiness.
				bool blocked = !simulatorOnly
							   && target.Readiness is
								  StationReadiness.NotReady or
								  StationReadiness.HardwareConfigured;
				if (blocked)
				{
					string errorMessage = string.Format(
						Loc.Service.GetString("Station.Switch.TargetNotReady",
							"Cannot switch: '{0}' is not ready. Check the Station indicator for details."),
						target.Name);
					Log.Model.Warn($"Pre-switch validation failed: switch to '{target.Name}' rejected (readiness={target.Readiness})");
					_switchTransitionError.OnNext(errorMessage);
					// A rejection reports Failed with CanRetry true. It leaves the active station,
					// settings and switching flag untouched, and no transition begins.
					_switchStatus.OnNext(new StationSwitchStatus(StationSwitchState.Failed, null, errorMessage, CanRetry: true));
					_eventLog.Log(StationEventType.Switch, $"Pre-switch rejected: '{target.Name}' readiness={target.Readiness}");
					return;
				}

				// Capture state before switch
				_preSwitchStationId = _activeStation.Value?.Id ?? Guid.Empty;
				_preSwitchOverrideActive = _isOverrideActive.Value;
				_preSwitchLastSwitchReason = _lastSwitchReason.Value;

				// The transition begins before the active station changes. Anything reacting to
				// the new station already sees IsSwitchingStationObs true, and the hardware-drop
				// watcher is in place.
				BeginSwitchTransition(target.Name);

				_activeStation.OnNext(target);
				_stationSettings.ActiveStationId = stationId;
				_stationSettings.Save();
				_isOverrideActive.OnNext(true);
				_lastSwitchReason.OnNext("Manual: switched to '" + target.Name + "'");

				// MC-870: log manual switch + override activation for the SAO follow-up.
				_eventLog.Log(StationEventType.Switch, "Manual switch to '" + target.Name + "'");
				_eventLog.Log(StationEventType.OverrideActivated, "Override active after manual switch to '" + target.Name + "'");

				// Simulator-only stations have no hardware to reconnect, so end the
				// transition immediately rather than waiting for ReadyToCapture.
				if (simulatorOnly)
				{
					// This runs after the station is set, so the subscriptions just opened are
					// disposed at once and the status returns to Idle.
					EndSwitchTransition(timedOut: false);
				}

				// MC-858: sync the student at switch time.
				if (target.ActivePlayer != null)
				{
					// The student changes only when the target has an active player; otherwise the
					// current student stays.
					_activeStudentService.ChangeActiveStudent(target.ActivePlayer.Id, false);
				}

				Log.Model.Info($"Active station set to '{target.Name}' ({stationId}) [override=true]");
			}
			finally
			{
				Interlocked.Exchange(ref _isSwitchingStation, 0);
			}
		}

		/// <summary>
		/// With a target id this is just SetActiveStation; without one it cycles through the
		/// stations in list order.
		/// </summary>
		public void SwitchStation(StationSwitchReason reason, Guid? targetId = null)
		{
			if (targetId.HasValue)
			{
				SetActiveStation(targetId.Value);
				return;
			}

			// Cycle to next station
			var current = _activeStation.Value;
			var stations = _stations.Items.ToList();
			if (stations.Count == 0)
			{
				return;
			}

			int currentIndex = current != null ? stations.FindIndex(s => s.Id == current.Id) : -1;
			// Example: three stations with the active one at index 2 give (2 + 1) % 3 = 0,
			// wrapping to the first. With no active station, or one not in the list, the index is
			// -1 and the first station is chosen.
			int nextIndex = (currentIndex + 1) % stations.Count;
			// Cycling still goes through SetActiveStation, so capture, readiness or the
			// re-entrancy guard can reject it.
			SetActiveStation(stations[nextIndex].Id);
		}

		// ── Switch transition tracking ───────────────────────────────────────────

		private void BeginSwitchTransition(string targetStationName)
		{
			// Clear any prior abort subscriptions
			_switchTransitionSub?.Dispose();
			// Disposing the old subscriptions first means an earlier transition's timeout or
			// removal watcher cannot end or abort this one.
			_switchHardwareDropSub?.Dispose();

			_switchTargetName.OnNext(targetStationName);
			_isSwitchingStationObs.OnNext(true);
			_switchStatus.OnNext(new StationSwitchStatus(StationSwitchState.Pending, targetStationName, null, false));
			// Skip(1) drops the first state emitted after subscribing, which is the current one if
			// the source replays it, so an already-current ReadyToCapture cannot end the
			// transition at once. Timeout covers only the wait for the first match, because
			// Take(1) then completes. The error handler, reached by the timeout or any source
			// error, ends the transition as timed out.
			Log.Model.Debug($"Switch transition started → '{targetStationName}'");

			// Success path: end the transition once capture reports ReadyToCapture again.
			_switchTransitionSub = _captureModel.Value.CurrentState
				.Skip(1)
				.Where(s => s == CaptureModelState.ReadyToCapture)
				.Take(1)
				// Belt-and-suspenders: in the (unlikely) event the state machine somehow
				// wedges mid-transition and never re-emits ReadyToCapture, fall back to
				// end-transition after 5 s rather than leaving the UI frozen at "Switching…".
				.Timeout(TimeSpan.FromSeconds(5), _schedulers.Default)
			.Subscribe(
				_ => EndSwitchTransition(timedOut: false),
				_ => EndSwitchTransition(timedOut: true));

			// Abort path: monitor hardware removal - only while switching.
			_switchHardwareDropSub = _forcePlateDevicesModel.Devices.Connect()
				.OnItemRemoved(_ =>
				{
					// With invokeOnUnsubscribe true, this callback also runs for each remaining
					// device when the subscription is disposed. The switching check makes those
					// calls return, since both end paths clear the flag before disposing.
					if (_isDisposed || !_isSwitchingStationObs.Value)
					{
						return;
					}
					var target = _activeStation.Value;
					if (target == null)
						return;
					// Connected plates are compared by string id against the target's configured
					// identifiers.
					var connected = _forcePlateDevicesModel.Devices.Items
						.Select(d => d.Identifier.ToStringId())
						.ToHashSet();
					// The switch aborts only when the target has force plate ids and none is still
					// connected. A station with no force plates, or with at least one plate left,
					// keeps switching.
					if (target.ForcePlateIdentifiers.Count == 0 || target.ForcePlateIdentifiers.Any(id => connected.Contains(id)))
						return;
					Log.Model.Warn("Hardware drop during switch transition — aborting");
					AbortSwitchTransition();
				}, invokeOnUnsubscribe: true)
				.Subscribe();
		}

		/// <summary>
		/// Ends the transition on ReadyToCapture, on timeout or error, or at once for
		/// simulator-only targets. The flag check makes repeat calls, and calls after an abort, do
		/// nothing.
		/// </summary>
		internal void EndSwitchTransition(bool timedOut)
		{
			// ObjectDisposedException is swallowed only when the model is already disposed; at any
			// other time it propagates to the caller.
			try
			{
				if (_isDisposed || !_isSwitchingStationObs.Value)
				{
					return;
				}
				if (timedOut)
				{
					// A timeout keeps the new station; only the log differs from the normal path.
					string capturedTarget = _switchTargetName.Value ?? "unknown";
					Log.Model.Debug($"Switch transition to '{capturedTarget}' timed out waiting for ReadyToCapture — keeping new station");
					// No revert here: the new station is kept.
				}

				// The flag is cleared before the subscriptions are disposed, so the removal
				// watcher's unsubscribe callbacks see false and do not abort.
				_isSwitchingStationObs.OnNext(false);
				_switchTargetName.OnNext(null);
				_switchStatus.OnNext(StationSwitchStatus.Idle);

				_switchTransitionSub?.Dispose();
				_switchTransitionSub = null;
				_switchHardwareDropSub?.Dispose();
				_switchHardwareDropSub = null;

				Log.Model.Debug($"Switch transition ended (timedOut={timedOut})");
			}
			catch (ObjectDisposedException) when (_isDisposed)
			{
				// Switch completion arriving on a background thread after dispose.
			}
		}

		/// <summary>
		/// Hardware dropped mid-transition. Revert to the pre-switch station and surface an error.
		/// </summary>
		private void AbortSwitchTransition()
		{
			try
			{
				// Runs only from the removal watcher and returns if the transition has already
				// ended.
				if (_isDisposed || !_isSwitchingStationObs.Value)
				{
					return;
				}

				var targetStationName = _switchTargetName.Value ?? "unknown";
				// Revert to pre-switch station
				RevertToOriginalStation();

				var current = _activeStation.Value;
				// bothLost is true when every station is NotReady or HardwareConfigured, whatever
				// the station count. The status is then Unhealthy with no retry; otherwise it is
				// Failed with retry allowed and names the station returned to.
				bool bothLost = _stations.Items.All(s =>
					s.Readiness is StationReadiness.NotReady or StationReadiness.HardwareConfigured);
				string errorMessage = bothLost
					? "Both stations lost connection. Check hardware."
					: $"Switch to '{targetStationName}' aborted — hardware disconnected. Returned to '{current?.Name ?? "unknown"}'.";

				_switchTransitionError.OnNext(errorMessage);
				_allStationsUnhealthy.OnNext(bothLost);

				_switchStatus.OnNext(new StationSwitchStatus(
					bothLost ? StationSwitchState.Unhealthy : StationSwitchState.Failed,
					null, errorMessage,
					CanRetry: !bothLost
				));

				// Clear IsSwitchingStation so the UI unfreezes
				_isSwitchingStationObs.OnNext(false);
				_switchTargetName.OnNext(null);

				// As in EndSwitchTransition, the flag is cleared before disposal; unlike it, the
				// status stays Failed or Unhealthy instead of returning to Idle.
				_switchTransitionSub?.Dispose();
				_switchTransitionSub = null;
				_switchHardwareDropSub?.Dispose();
				_switchHardwareDropSub = null;

				Log.Model.Warn($"Switch transition aborted: {errorMessage}");
			}
			catch (ObjectDisposedException) when (_isDisposed)
			{
				// Hardware removal event arriving on a background thread after dispose.
			}
		}
	}
}
