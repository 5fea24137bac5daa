/*
 * Turns several hardware and station streams into the four-step setup banner (version, detect,
 * assign, calibrate), plus guidance and completion text, for the selected station tab. The
 * constructor combines the device, staleness, tab and calibrating inputs with a per-tab
 * version-with-layout lookup and the participation setting. It hands each combined value to
 * EvaluateSetupProgress on the UI scheduler. EvaluateSetupProgress caches its inputs so
 * OnCultureChanged can replay them and refresh the localized strings. Dispose detaches the culture
 * handler and releases both subscriptions.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DynamicData;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using Loc = TelnoRen.Model.Interfaces.Platform.Loc;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using VM = TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Settings.Hardware;

public sealed class SetupProgressVM : ReactiveObject, VM.ISetupProgressVM, IDisposable
{
	/// <summary>
	/// Holds both constructor subscriptions, which are disposed together in Dispose.
	/// </summary>
	private readonly DisposableGroup _subscriptions = new DisposableGroup();

	// Copies of the last input state, used to rebuild the localized strings on a CultureChanged event.
	private bool _lastHasDevices;
	private CalibrationStaleness _lastStaleness;
	private VM.IStationTabVM _lastTab;
	private ISensorPlateVersionWithDeviceLayout _lastVersionWithLayout;
	private bool _lastCalibrating;
	private SensorPlateParticipation _lastParticipation;

	private bool _showSetupProgress;
	private VM.SetupStepState _setupStepVersion;
	private VM.SetupStepState _setupStepDetect;
	private VM.SetupStepState _setupStepAssign;
	private VM.SetupStepState _setupStepCalibrate;
	private string _setupGuidanceText = string.Empty;
	private string _setupCompletionMessage = string.Empty;

	/// <summary>
	/// Backing field for the private calibrating flag, which is cleared when staleness changes. It
	/// is separate from the calibrating value passed to EvaluateSetupProgress, which comes from the
	/// isSensorPlateCalibrating stream.
	/// </summary>
	private bool _isSensorPlateCalibrating;

	#region Display properties

	/// <summary>
	/// Each display property raises change notification only when the new value differs, so
	/// repeated evaluations with the same result cause no UI updates.
	/// </summary>
	public bool ShowSetupProgress { get => _showSetupProgress; private set => this.RaiseAndSetIfChanged(ref _showSetupProgress, value); }
	public VM.SetupStepState SetupStepVersion { get => _setupStepVersion; private set => this.RaiseAndSetIfChanged(ref _setupStepVersion, value); }
	public VM.SetupStepState SetupStepDetect { get => _setupStepDetect; private set => this.RaiseAndSetIfChanged(ref _setupStepDetect, value); }
	public VM.SetupStepState SetupStepAssign { get => _setupStepAssign; private set => this.RaiseAndSetIfChanged(ref _setupStepAssign, value); }
	public VM.SetupStepState SetupStepCalibrate { get => _setupStepCalibrate; private set => this.RaiseAndSetIfChanged(ref _setupStepCalibrate, value); }
	public string SetupGuidanceText { get => _setupGuidanceText; private set => this.RaiseAndSetIfChanged(ref _setupGuidanceText, value); }
	public string SetupCompletionMessage { get => _setupCompletionMessage; private set => this.RaiseAndSetIfChanged(ref _setupCompletionMessage, value); }

	/// <summary>
	/// True while a sensor-plate calibration is in flight.
	/// </summary>
	private bool IsSensorPlateCalibrating { get => _isSensorPlateCalibrating; set => this.RaiseAndSetIfChanged(ref _isSensorPlateCalibrating, value); }

	#endregion

	#region Constructor

	/// <summary>
	/// uiScheduler is optional; passing one, for example a test scheduler, replaces the main-thread
	/// scheduler for both subscriptions.
	/// </summary>
	public SetupProgressVM(
		IDeviceLayoutModel deviceLayoutModel,
		IStationModel stationModel,
		IObservable<bool> hasActiveStationDevices,
		IObservable<CalibrationStaleness> activeCalibrationStaleness,
		IObservable<VM.IStationTabVM> selectedStationTab,
		IObservable<bool> isSensorPlateCalibrating,
		IScheduler uiScheduler = null)
	{
		// Every model and observable argument is required; only uiScheduler may be null.
		ArgumentNullException.ThrowIfNull(deviceLayoutModel);
		ArgumentNullException.ThrowIfNull(stationModel);
		ArgumentNullException.ThrowIfNull(hasActiveStationDevices);
		ArgumentNullException.ThrowIfNull(activeCalibrationStaleness);
		ArgumentNullException.ThrowIfNull(selectedStationTab);
		ArgumentNullException.ThrowIfNull(isSensorPlateCalibrating);

		uiScheduler ??= RxSchedulers.MainThreadScheduler;

		// Resolve the tab's station object from the directory.
		var stationsObs = ((IStationDirectory)stationModel).Stations
			.Connect()
			.ToCollection()
			.StartWith(Array.Empty<IStation>());
		// Maps the selected tab to its station's version-with-layout. The stations and
		// StationStates sources start with a seed value, so CombineLatest fires as soon as the tab
		// stream emits. After that, any station collection change or state change reruns the
		// lookup. A null tab, or a tab whose StationId matches no station, yields null.
		// DistinctUntilChanged drops repeated results so an unchanged lookup does not re-evaluate.
		var versionWithLayoutForTab = selectedStationTab
			.CombineLatest(
				stationsObs,
				((IStationDirectory)stationModel).StationStates
					.Select(_ => Unit.Default)
					.StartWith(Unit.Default),
				(tab, _, _) => tab is null
					? null
					: ((IStationDirectory)stationModel).Stations.Items
						.FirstOrDefault(x => x.Id == tab.StationId))
			.Select(station => station is null
				? null
				: deviceLayoutModel.GetVersionWithLayoutForStation(station))
			.DistinctUntilChanged();

		// Has no seed value, so the combined evaluation stays silent until participation emits at
		// least once, like the four direct inputs.
		var participation = ((IStationHardwareStore)stationModel).SensorPlateParticipation
			.DistinctUntilChanged();

		// The calibrating flag is its own input (isSensorPlateCalibrating), not derived from staleness.
		hasActiveStationDevices
			.CombineLatest(
				activeCalibrationStaleness,
				selectedStationTab,
				isSensorPlateCalibrating,
				(devices, staleness, tab, calibrating) => (devices, staleness, tab, calibrating))
			.CombineLatest(
				versionWithLayoutForTab,
				participation,
				(props, version, part) =>
					(props.devices, props.staleness, props.tab, props.calibrating, version, part))
			.ObserveOn(uiScheduler)
			.Subscribe(x => EvaluateSetupProgress(x.devices, x.staleness, x.tab, x.version, x.calibrating, x.part))
			.AddTo(_subscriptions);

		// Reset the calibrating flag whenever staleness changes while it is set.
		activeCalibrationStaleness
			.Where(_ => IsSensorPlateCalibrating)
			.ObserveOn(uiScheduler)
			.Subscribe(_ => IsSensorPlateCalibrating = false)
			.AddTo(_subscriptions);

		// Re-evaluate on culture change so the localized prose refreshes.
		Model.Interfaces.Platform.Loc.Service.CultureChanged += OnCultureChanged;
	}

	#endregion

	#region CultureChanged

	/// <summary>
	/// Replays the last cached inputs; if it fires before the first combined emission, evaluation
	/// runs on the fields' default values.
	/// </summary>
	private void OnCultureChanged(object sender, System.Globalization.CultureInfo e)
	{
		EvaluateSetupProgress(
			_lastHasDevices, _lastStaleness, _lastTab,
			_lastVersionWithLayout, _lastCalibrating, _lastParticipation);
	}

	#endregion

	#region Worker

	/// <summary>
	/// Picks the first matching case in this order: plates disabled, all done, no version, no
	/// devices, no assigned plates, calibrating, ready to calibrate. Example: version set, devices
	/// present and a tab with zero assigned plates gives Version and Detect Complete, Assign Active
	/// and Calibrate Pending, with the banner shown.
	/// </summary>
	private void EvaluateSetupProgress(
		bool hasDevices,
		CalibrationStaleness staleness,
		VM.IStationTabVM tab,
		ISensorPlateVersionWithDeviceLayout versionWithLayout,
		bool calibrating,
		SensorPlateParticipation participation)
	{
		// Cache for CultureChanged re-render.
		_lastHasDevices = hasDevices;
		// The cache is written before any early return, so a culture replay sees the same inputs
		// whichever branch ran.
		_lastStaleness = staleness;
		_lastTab = tab;
		_lastVersionWithLayout = versionWithLayout;
		_lastCalibrating = calibrating;
		_lastParticipation = participation;

		// Standalone station — no plate pipeline to set up. Hide the setup rows entirely and surface a
		// completion message. Takes precedence over all other evaluation.
		if (participation == SensorPlateParticipation.Disabled)
		{
			// Disabled participation wins even when the version or devices are missing; all steps
			// read Complete although the banner is hidden.
			ShowSetupProgress = false;
			SetupStepVersion = SetupStepState.Complete;
			SetupStepDetect = SetupStepState.Complete;
			SetupStepAssign = SetupStepState.Complete;
			SetupStepCalibrate = SetupStepState.Complete;
			SetupGuidanceText = string.Empty;
			SetupCompletionMessage = Model.Interfaces.Platform.Loc.Service
				.GetString("Settings.Station.SensorPlatesDisabledComplete");
			return;
		}

		// A null versionWithLayout (no tab, no matching station or no layout) counts as a missing
		// version and puts the banner on its first step.
		bool hasVersionId = versionWithLayout?.Version is not null;
		bool hasDevicesP = hasDevices;
		// A null tab counts as no plates assigned.
		bool hasAssignedPlates = tab is not null && tab.AssignedForcePlates.Count > 0;
		// Any staleness other than Fresh keeps the calibrate step open even when calibrating is
		// false.
		bool isFresh = staleness == CalibrationStaleness.Fresh;

		// All-done path: every setup step complete AND no live calibration running. Banner hides,
		// guidance text goes empty.
		if (hasVersionId && hasDevicesP && hasAssignedPlates && isFresh && !calibrating)
		{
			ShowSetupProgress = false;
			SetupStepVersion = SetupStepState.Complete;
			SetupStepDetect = SetupStepState.Complete;
			SetupStepAssign = SetupStepState.Complete;
			SetupStepCalibrate = SetupStepState.Complete;
			SetupGuidanceText = string.Empty;
			SetupCompletionMessage = Model.Interfaces.Platform.Loc.Service
				.GetString("Settings.Station.SetupProgress.SystemReady");
			return;
		}

		// setup not complete — banner shows
		ShowSetupProgress = true;
		// The completion message is cleared so that it and the guidance text never show together.
		SetupCompletionMessage = string.Empty; // hidden while setup incomplete

		if (!hasVersionId)
		{
			SetupStepVersion = SetupStepState.Active;
			SetupStepDetect = SetupStepState.Pending;
			SetupStepAssign = SetupStepState.Pending;
			SetupStepCalibrate = SetupStepState.Pending;
			SetupGuidanceText = Model.Interfaces.Platform.Loc.Service
				.GetString("Settings.Station.SetupProgress.SelectVersion");
			return;
		}

		// Reached only when the version is known, so Version is marked Complete.
		if (!hasDevicesP)
		{
			SetupStepVersion = SetupStepState.Complete;
			SetupStepDetect = SetupStepState.Active;
			SetupStepAssign = SetupStepState.Pending;
			SetupStepCalibrate = SetupStepState.Pending;
			SetupGuidanceText = Model.Interfaces.Platform.Loc.Service
				.GetString("Settings.Station.SetupProgress.ConnectPlates");
			return;
		}

		if (!hasAssignedPlates)
		{
			SetupStepVersion = SetupStepState.Complete;
			SetupStepDetect = SetupStepState.Complete;
			SetupStepAssign = SetupStepState.Active;
			SetupStepCalibrate = SetupStepState.Pending;
			SetupGuidanceText = "Assign plates — step on a plate to assign it to this station.";
			return;
		}

		// version + devices + plate-assigned all OK; calibration is now in play.
		if (calibrating)
		{
			SetupStepVersion = SetupStepState.Complete;
			SetupStepDetect = SetupStepState.Complete;
			SetupStepAssign = SetupStepState.Complete;
			SetupStepCalibrate = SetupStepState.Active;
			// A null tab falls back to the word "station" for the name.
			string stationName = tab?.Name ?? "station";
			SetupGuidanceText = $"Calibrating {stationName}…";
			return;
		}

		// not calibrating → calibration is the next thing to do.
		SetupStepVersion = SetupStepState.Complete;
		SetupStepDetect = SetupStepState.Complete;
		SetupStepAssign = SetupStepState.Complete;
		SetupStepCalibrate = SetupStepState.Active;
		// Uses the same fallback as the calibrating branch; this branch covers calibration that is
		// not Fresh with nothing running.
		string tabName = tab?.Name ?? "station";
		SetupGuidanceText = $"Calibrate {tabName} →";
	}

	#endregion

	#region Dispose

	public void Dispose()
	{
		// The CultureChanged event's handler list holds a reference to this instance, so the
		// handler is removed before the subscriptions are released.
		Model.Interfaces.Platform.Loc.Service.CultureChanged -= OnCultureChanged;
		_subscriptions.Dispose();
	}

	#endregion
}
