/*
 * Describes one sensor plate device with fixed data built from a sensor plate version. Its name
 * and version come from that version, and the device description pairs one test pressure pad with
 * one force plate. Three layout entries give plate outlines in centimetres. Commands run empty
 * actions, Dispose releases nothing, and the observables each emit a single value and then
 * complete. Properties not assigned in the constructor keep their type's default value.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Interaction.Enums;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Windows.Input;
using Splat;

namespace TelnoRen.ViewModel.Design.Settings.Hardware;

public sealed class SensorPlateDeviceDesignVM : ReactiveObject, ISensorPlateDeviceVM
{
    private readonly ReadOnlyObservableCollection<IPlateLayoutEntryVM> _layoutEntries;

    public ICommand CalibrateCommand { get; }
    public bool CanConfigureSensorPlate { get; }
    public ICommand ConfigureHardwareDeviceCommand { get; }
    public IDataDeviceModel DataDevice { get; }
    public ICommand DiagnosticsCommand { get; }
    public bool EnableSensorEdgeDiagnostics { get; }
    public Warning[] Warnings { get; }
    public SensorPlateDeviceWithHardwareDevices DescAndDevices { get; }
    public ICommand SetZeroSetBaselineCommand { get; }
    public ICommand ClearZeroSetBaselineCommand { get; }
    public string ZeroSetStatusText { get; }
    public bool ZeroSetInProgress { get; }
    public double ZeroSetProgress { get; }
    public string SetBaselineButtonText { get; }
    public bool CanSetBaseline { get; }
    public bool HasWarnings { get; }
    public ThreeState IsCalibrated { get; }
    public string IsCalibratedText { get; }
    public bool IsConnected { get; }
    public string IsConnectedText { get; }
    public bool IsEnabled { get; set; }
    public string Name { get; }
    public string PositionLabel { get; set; } = "Front Left";
    public ReadOnlyCollection<IHardwareDeviceVM> HardwareDevices { get; }
    public ISensorPlateVersion DeviceVersion { get; }
    public IObservable<bool> DeviceUpdated { get; }
    public PositionKey PositionKey { get; } = PositionKey.FrontLeft;
    public bool CanCalibrate { get; }
    /// <summary>
    /// Each subscription receives one false and then completion, so watchers never see calibration
    /// start.
    /// </summary>
    public IObservable<bool> IsCalibrating
    {
        get { return Observable.Return(false); }
    }
    public void Dispose()
    {
           }

    public string DeviceIdentifierText { get; } = "AxioForce Launch Pad — ID A3F8";

    /// <summary>
    /// The parameterless constructor chains to the main one with a fixed version. It is the
    /// constructor the dialog and settings design view models call.
    /// </summary>
    public SensorPlateDeviceDesignVM() : this(new SensorPlateVersion15_BaseballWithPressure()) { }
    public SensorPlateDeviceDesignVM(ISensorPlateVersion sensorPlateVersion)
    {
        DeviceVersion = sensorPlateVersion;
        Name = sensorPlateVersion.Name;

        // The description holds one pressure pad, identified with the test device type and tagged
        // with the same version, plus one force plate with a default identifier. The last argument
        // is an empty collection.
        DescAndDevices = new SensorPlateDeviceWithHardwareDevices(new SensorPlateDeviceMultiPlate(sensorPlateVersion,
        [
            new SensorPlateDevicePressurePadWithVersion(new PressurePadIdentifier("test", PressurePadDeviceType.TestDeviceMp4), sensorPlateVersion)
        ], [
            new SensorPlateDeviceForcePlate(new ForcePlateIdentifier())
        ]), sensorPlateVersion, []);

        // Both rectangles list their corners in the same order: (+x,+y), then (-x,+y), (-x,-y) and
        // (+x,-y). This one spans 100 cm by 50 cm, centred on the origin.
        var rect1 = new RectWithUnits(
        [
            Length2d.FromCentimeters(50, 25),
            Length2d.FromCentimeters(-50, 25),
            Length2d.FromCentimeters(-50, -25),
            Length2d.FromCentimeters(50, -25)
        ]);

        // Spans x from -50 to 50 cm and y from 25 to 155 cm, which is 100 cm by 130 cm. It shares
        // its y = 25 edge with rect1, so the two outlines sit edge to edge.
        var rect2 = new RectWithUnits(
        [
            Length2d.FromCentimeters(50, 155),
            Length2d.FromCentimeters(-50, 155),
            Length2d.FromCentimeters(-50, 25),
            Length2d.FromCentimeters(50, 25)
        ]);

        // The front plate and the pressure pad both use rect2, so their outlines coincide on
        // screen. Only the first entry starts highlighted.
        _layoutEntries = new ReadOnlyObservableCollection<IPlateLayoutEntryVM>(new ObservableCollection<IPlateLayoutEntryVM>
        {
            new PlateLayoutEntryDesignVM(rect2, "frontForcePlate") { IsHighlighted = true },
            new PlateLayoutEntryDesignVM(rect1, "backForcePlate"),
            new PlateLayoutEntryDesignVM(rect2, "pressurePad")
        });

        CalibrateCommand = ReactiveCommand.Create(() => { });
        DiagnosticsCommand = ReactiveCommand.Create(() => { });
        ConfigureHardwareDeviceCommand = ReactiveCommand.Create(() => { });
        HardwareDevices = new ReadOnlyCollection<IHardwareDeviceVM>([]);
    }

    public ReadOnlyObservableCollection<IPlateLayoutEntryVM> LayoutEntries => _layoutEntries;
    /// <summary>
    /// Emits the current collection once per subscription and then completes.
    /// </summary>
    public IObservable<IReadOnlyCollection<IPlateLayoutEntryVM>> LayoutEntriesSnapshots => Observable.Return<IReadOnlyCollection<IPlateLayoutEntryVM>>(_layoutEntries);
    public double Rotation { get; }
}
