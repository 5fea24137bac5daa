/*
 * Builds a StationDeviceListVM over one station that is assigned force plates A and B. The only
 * detected sensor plate device holds plate A alone and is calibrated. The other inputs are empty
 * lists, observables that emit once or never, and the immediate scheduler, so the readiness can be
 * read right after construction. The test then checks that the station is not reported ready.
 */
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Extensions;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Interaction.Enums;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using TelnoRen.ViewModel.Settings.Hardware;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenViewModel;

/// <summary>Whether every station of the settings' device pane has its assigned plates detected and calibrated.</summary>
public sealed class StationDeviceListVMTests
{
    [Fact]
    public void A_Station_Whose_Second_Assigned_Plate_Is_Not_Detected_Is_Not_Ready()
    {
        VmTestEnvironment.Init();
        // The station refers to plates by ToStringId strings, so the station and the detected
        // device share this one identifier.
        var plateA = new ForcePlateIdentifier("A", default);
        var detected = new SensorPlateDeviceWithHardwareDevices(Fake.Of<ISensorPlateDevice>(), Fake.Of<ISensorPlateVersion>(),
            [Fake.Of<IForcePlateDevice>(("Identifier", plateA))]);
        var plates = new SourceList<ISensorPlateDeviceVM>();
        // Calibration reports Success, so the missing detection of plate B is the only thing that
        // can keep the station from being ready.
        plates.Add(Fake.Of<ISensorPlateDeviceVM>(("DescAndDevices", detected), ("IsCalibrated", ThreeState.Success)));
        var stations = new SourceList<IStation>();
        // Plate B is built only for its string id and is never detected; with no pressure pads
        // assigned, none are needed.
        stations.Add(Fake.Of<IStation>(("ForcePlateIdentifiers", new[] { plateA.ToStringId(), new ForcePlateIdentifier("B", default).ToStringId() }),
            ("PressurePadIdentifiers", Array.Empty<string>())));

        using var vm = new StationDeviceListVM(
            Fake.Of<IStationModel>(("Stations", stations), ("StationStates", Observable.Return(ImmutableArray<StationState>.Empty))),
            Fake.Of<IForcePlateDevicesModel>(("Devices", new SourceList<IForcePlateDevice>())),
            Fake.Of<IPressurePadDevicesModel>(("Devices", new SourceList<IPressurePadDevice>())),
            Fake.Of<ISensorPlateDevicesListVM>(("SensorPlateDevicesList", plates)), Fake.Of<ISensorPlateDeviceVMFactory>(),
            new SensorPlateDetectionFilterChain(Fake.Of<ILicenseService>(("LicenseInformation", new MotionCatalystLicense()))),
            Observable.Return<IStationTabVM?>(null), new ReadOnlyObservableCollection<IStationTabVM>([]),
            Observable.Never<Unit>(), Observable.Never<IReadOnlySet<string>>(),
            Fake.Of<IActiveSensorPlateLayoutModel>(("AnyLayoutSaved", Observable.Return(Unit.Default).CastToNonBlocking())),
            Fake.Of<IDeviceLayoutModel>(), ImmediateScheduler.Instance);

        // One of the two assigned plates is not detected, so the station is not ready.
        Assert.False(vm.IsAllStationsReady);
    }
}
