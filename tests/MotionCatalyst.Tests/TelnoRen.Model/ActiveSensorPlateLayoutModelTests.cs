using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Kernel;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using MotionCatalyst.Tests.TelnoRenViewModel;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Model.Station;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Model.Setup;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenModel;

/// <summary>
/// The active sensor plate layout (110 ActiveSensorPlateLayoutModel) over the station model, the saved layouts, the
/// configured sensor plate version (none here, as without a licence) and the simulated hardware's version.
/// </summary>
public sealed class ActiveSensorPlateLayoutModelTests
{
    static ActiveSensorPlateLayoutModelTests()
    {
        // The logger is shared by the whole test run, so it is only set up when no other class has
        // already done so.
        if (!Log.IsInitialized) Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
    }

    [Fact]
    public void The_simulated_version_gets_a_saved_active_layout_and_a_station_switch_loads_the_station_layout()
    {
        // A fresh temp folder means the layout file starts absent, so what is loaded later holds
        // only what the model saved.
        var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "DeviceLayout.xml");
        var settings = DeviceLayoutSettings.Load(file);
        // The first known non-obsolete version with a force plate acts as the simulated hardware's
        // version.
        var version = SensorPlateVersions.AllKnownVersions.First(v => v.ForcePlate is not null && !v.Obsolete);
        var first = new TelnoRen.Model.Station.Station(new StationSetting { Name = "Station 1" });
        // The second station points at a random layout id that no saved layout has.
        var second = new TelnoRen.Model.Station.Station(new StationSetting { Name = "Station 2" }) { DeviceLayoutId = Guid.NewGuid() };
        var stations = new SourceList<IStation>();
        stations.AddRange([first, second]);
        var activeStation = new BehaviorSubject<IStation>(first);
        // Calling OnNext on activeStation below is how the test switches the station the model
        // sees.
        var stationModel = Fake.Of<IStationModel>(("ActiveStation", activeStation.CastToNonBlocking()), ("Stations", stations));
        var connectivity = Fake.Of<IHardwareSystemSimulatedConnectivityService>(
            ("SensorPlateVersion", new BehaviorSubject<ISensorPlateVersion>(version).CastToNonBlocking()));
        // A null selected version stands for no configured sensor plate version.
        var versionModel = Fake.Of<ISensorPlateVersionModel>(
            ("SelectedSensorPlateVersion", new BehaviorSubject<ISensorPlateVersion>(null!).CastToNonBlocking()));

        using var model = new ActiveSensorPlateLayoutModel(stationModel, settings, versionModel,
            Fake.Of<IHardwareSystemSimulated>(("ConnectivityService", connectivity)));

        // No configured version: a layout of the simulated version is made, saved and made active, and the active
        // station is moved onto it.
        var layout = model.ActiveLayout.Latest();
        Assert.NotNull(layout);
        Assert.Contains(version.GetDeviceLayoutIds(), id => id.ID == layout.DeviceLayoutId);
        Assert.Same(version, model.SensorPlateVersionWithLayoutLive.Latest()!.Version);
        Assert.Same(layout, model.SensorPlateVersionWithLayoutLive.Latest()!.DeviceLayout);
        Assert.Equal(layout.DeviceLayoutId, first.DeviceLayoutId);
        // The fake records calls by name; SaveStations must have been called once the active
        // station was moved onto the new layout.
        Assert.Contains(Fake.Of(stationModel).Calls, c => c.Name == "SaveStations");
        // Reloading the file shows that the layout and the active layout id were written to disk,
        // not just held in memory.
        var saved = DeviceLayoutSettings.Load(file);
        Assert.Equal(layout.DeviceLayoutId, saved.ActiveLayoutId);
        Assert.NotNull(saved.FindLayoutById(layout.DeviceLayoutId));

        // A station whose layout is not saved leaves no active layout, and its unknown layout is cleared.
        activeStation.OnNext(second);
        Assert.Null(model.ActiveLayout.Latest());
        Assert.Null(model.SensorPlateVersionWithLayoutLive.Latest());
        Assert.Equal(Guid.Empty, second.DeviceLayoutId);

        // Back on the first station, its saved layout is active again.
        activeStation.OnNext(first);
        // Switching back makes the first station's saved layout active again.
        Assert.Equal(layout.DeviceLayoutId, model.ActiveLayoutId.Latest());
        Assert.Equal(layout.DeviceLayoutId, model.ActiveLayout.Latest()!.DeviceLayoutId);
    }

    [Fact]
    public void A_device_setup_keeps_the_pressure_pad_position_of_the_layout()
    {
        var version = SensorPlateVersions.AllKnownVersions.First(v => v.PressurePad is not null && !v.Obsolete);
        var layout = DeviceLayoutSettingFactory.Create(version);
        // The pad is moved off its factory position, so the assert can tell the layout's value
        // from a default.
        layout.PressurePads[0].CenterPosition = Length2d.FromMeters(0.3, -0.2);
        var versionSubject = new BehaviorSubject<ISensorPlateVersion>(version).CastToNonBlocking();
        // The same subject backs both version properties, so the model sees one version whichever
        // it reads.
        var versionModel = Fake.Of<ISensorPlateVersionModel>(("SensorPlateVersion", versionSubject), ("SelectedSensorPlateVersion", versionSubject));
        var layoutModel = Fake.Of<IActiveSensorPlateLayoutModel>(("ActiveLayout", new BehaviorSubject<DeviceLayoutSetting>(layout).CastToNonBlocking()));

        using var model = new TelnoRen.Model.Capture.BusinessLogic.DeviceSetupFromSettingsModel(versionModel, layoutModel);

        DeviceSetup? setup = null;
        // The subjects already hold values, so the subscription sets setup at once, before the
        // assert reads it.
        using var sub = model.Setup.Subscribe(s => setup = s);
        Assert.Equal(Length2d.FromMeters(0.3, -0.2), setup!.PressurePads.Single().CenterPosition);
    }

    [Fact]
    public void A_take_update_queued_when_the_playback_layout_model_is_disposed_does_not_throw()
    {
        // A HistoricalScheduler runs queued work only when Start is called, so the test decides
        // when the viewport B update runs.
        var scheduler = new HistoricalScheduler();
        var activeAnalysisB = new Subject<Optional<ITakeAnalysis>>();
        // Releasing viewport A's feed runs the queued viewport B update, as the default scheduler's thread may
        // while Dispose is under way.
        var playback = Fake.Of<IAnalysisPlaybackModel>(
            ("ActiveAnalysisA", Observable.Create<Optional<ITakeAnalysis>>(_ => () => scheduler.Start())),
            ("ActiveAnalysisB", activeAnalysisB));
        // The playback model is passed lazily, and the fake ISchedulers hands out the historical
        // scheduler as Default.
        var model = new PlaybackSensorPlateLayoutModel(new Lazy<IAnalysisPlaybackModel>(() => playback), Fake.Of<ISchedulers>(("Default", scheduler)));
        var view = Fake.Of<ITakeDataView>(("SensorPlateVersion", SensorPlateVersions.AllKnownVersions.First()), ("DeviceLayout", new DeviceLayoutSetting()));

        // Pushing a take analysis for viewport B queues its update on the historical scheduler;
        // the update does not run yet.
        activeAnalysisB.OnNext(Optional.Some(Fake.Of<ITakeAnalysis>(("DataView", view))));

        // Record.Exception returns null only if Dispose, together with the update it sets off,
        // completes without throwing.
        Assert.Null(Record.Exception(model.Dispose));
    }
}
