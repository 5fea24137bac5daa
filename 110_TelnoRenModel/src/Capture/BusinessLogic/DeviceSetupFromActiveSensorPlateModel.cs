/*
 * Publishes the current DeviceSetup as a replayed stream, built from the active sensor plate
 * layout and the saved plate version, and falling back to a setup from the simulated hardware when
 * the real branch yields null. The constructor wires the pipeline and connects it at once, so it
 * runs from construction until Dispose releases the connection. Before each real setup is built,
 * the layout is passed with the active station's slot assignments to
 * DeviceLayoutSettingFactory.StampSlotIdentifiers.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Model.Setup;

namespace TelnoRen.Model.Capture.BusinessLogic;

/// <inheritdoc />
public sealed class DeviceSetupFromActiveSensorPlateModel : IDeviceSetupModel
{
    /// <summary>
    /// Replay(1) keeps the latest setup, so a late subscriber gets the current value immediately.
    /// </summary>
    private readonly IConnectableObservable<DeviceSetup?> _setup;
    /// <summary>
    /// Connection handle from Connect; disposing it ends the upstream subscriptions.
    /// </summary>
    private readonly IDisposable _setupObs;
    private readonly IStationModel _stationModel;

    private bool _isDisposed;

    public DeviceSetupFromActiveSensorPlateModel(
        IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
        IDeviceLayoutModel deviceLayoutModel,
        ISettingsModel settingsModel,
        IHardwareSystemSimulated simulatedHardwareSystem,
        IStationModel stationModel)
    {
        ArgumentNullException.ThrowIfNull(activeSensorPlateLayoutModel);
        ArgumentNullException.ThrowIfNull(deviceLayoutModel);
        ArgumentNullException.ThrowIfNull(settingsModel);
        ArgumentNullException.ThrowIfNull(simulatedHardwareSystem);
        ArgumentNullException.ThrowIfNull(stationModel);

        _stationModel = stationModel;

        // A saved version of 0 makes the real branch emit null.
        var settingSensorPlateVersion = settingsModel.Hardware.GetSavedObservable()
            .Select(h => h.SensorPlateVersion);

        // Re-emit whenever the active station's plate-to-slot bindings change, so a swap
        // without an accompanying mode transition still forces a DeviceSetup recompute.
        var plateAssignmentsChanged = _stationModel.PlateAssignmentsChanged
            .StartWith(Unit.Default);

        // WhereNotNull keeps the real branch silent until a layout exists, and CombineLatest waits
        // for every source to emit once. The StartWith on plate assignments stops that source from
        // blocking the first value.
        var realSetup = activeSensorPlateLayoutModel.SensorPlateVersionWithLayoutLive
            .WhereNotNull()
            .CombineLatest(settingSensorPlateVersion,
                static (versionWithLayout, sensorPlateVersion) => (versionWithLayout, sensorPlateVersion))
            .CombineLatest(plateAssignmentsChanged,
                static (versionAndSetting, _) => versionAndSetting)
            .Select(v =>
            {
                // Returning null lets the simulated setup take over in the final combine.
                if (v.sensorPlateVersion == 0)
                    return null;

                // Runs before FromSensorPlateVersion, so the helper receives a layout that has
                // gone through the station stamp.
                StampLayoutFromActiveStation(v.versionWithLayout.DeviceLayout);

                return DeviceSetupHelper.FromSensorPlateVersion(v.versionWithLayout.Version,
                    v.versionWithLayout.DeviceLayout);
            })
            .Catch((ArgumentNullException e) =>
            {
                // Only ArgumentNullException is caught here. After it is logged, the real branch
                // ends without emitting further values.
                Log.Model.Error(e, "Error when listening to sensorplate version and active layout");

                return Observable.Empty<DeviceSetup>();
            });

        // A null simulated version gives null; otherwise a layout is created from the version
        // number.
        var simulatedSetup = simulatedHardwareSystem.ConnectivityService.SensorPlateVersion
            .Select(version =>
            {
                if (version is null)
                    return (DeviceSetup?)null;

                var layout = DeviceLayoutSettingFactory.Create(version.Version);

                return DeviceSetupHelper.FromSensorPlateVersion(version, layout);
            });

        // For example, with real null and simulated S the stream emits S, and a later real R
        // replaces it. StartWith(null) lets the combine emit as soon as the simulated side does.
        _setup = realSetup
            .StartWith((DeviceSetup?)null)
            .CombineLatest(simulatedSetup,
                static (real, simulated) => (DeviceSetup?)real ?? simulated)
            .Replay(1);

        _setupObs = _setup.Connect();
    }

    /// <inheritdoc />
    public IObservable<DeviceSetup?> Setup => _setup;

    public void Dispose()
    {
        // A second Dispose call does nothing.
        if (_isDisposed) return;

        try
        {
            _setupObs.Dispose();
        }
        finally
        {
            // Set in finally, so a throwing dispose is not retried.
            _isDisposed = true;
        }
    }


    private void StampLayoutFromActiveStation(MotionCatalyst.Settings.Program.DeviceLayoutSetting layout)
    {
        IStation? station = null;
        // Reads the station synchronously: the Take(1) subscription is disposed right after
        // Subscribe. If ActiveStation has not emitted by then, station stays null and nothing is
        // stamped.
        using (_stationModel.ActiveStation
            .Take(1)
            .Subscribe(s => station = s))
        {
        }

        if (station is null)
            return;

        // Force plate slots come first, then pressure pad slots. Null lists are skipped, and an
        // empty total returns without stamping.
        var assignments = new List<PlateSlotAssignment>();
        if (station.ForcePlateSlots is not null)
            assignments.AddRange(station.ForcePlateSlots);
        if (station.PressurePadSlots is not null)
            assignments.AddRange(station.PressurePadSlots);

        if (assignments.Count == 0)
            return;

        var result = DeviceLayoutSettingFactory.StampSlotIdentifiers(layout, assignments, station.Name);

        // Logs only when at least one slot was stamped.
        if (result.Stamped.Count > 0)
        {
            Log.Model.Info($"Startup stamp: stamped {result.Stamped.Count} slot(s), " +
                           $"{result.Unstamped.Count} unstamped");
        }
    }
}
