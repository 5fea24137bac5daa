/*
 * Builds one status view model for each hardware device on every connected sensor plate and
 * exposes them as a bindable collection. TransformMany flattens each plate's HardwareDevices into
 * a single change stream, mapping force plates to ForcePlateDebugVM and pressure pads to
 * DeviceStatusDebugViewPressurePadVM. DisposeMany disposes each view model when its plate leaves
 * the list, and Bind fills the read-only collection on the UI thread.
 */
using DynamicData;
using ReactiveUI;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using MotionCatalyst.Settings;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

/// <summary>
/// Debug viewer for all hardware devices
/// </summary>
public sealed class HardwareDeviceDebugViewVM : ReactiveObject, IHardwareStatusDebugViewVM
{
    private readonly DisposableGroup _cd = new();
    private readonly ReadOnlyObservableCollection<IDeviceStatusDebugViewVM> _devicesStatusDebugVMs;
    private bool _isDisposed;

    public HardwareDeviceDebugViewVM(
        ISensorPlateDevicesListVM sensorPlateDevicesListVM,
        ISettingsModel settings)
    {
        ArgumentNullException.ThrowIfNull(sensorPlateDevicesListVM);
        ArgumentNullException.ThrowIfNull(settings);

        // Each device is mapped once, when its plate is added; HardwareDevices is not observed for
        // later changes.
        var devices = sensorPlateDevicesListVM.SensorPlateDevicesList
            .Connect()
            .ObserveOn(ThreadingDiscipline.UiScheduler)
            .TransformMany(sensorPlateDeviceVM => sensorPlateDeviceVM.HardwareDevices.Select(v =>
            {
                return v switch
                {
                    IHardwareDeviceForcePlateVM forcePlateVM =>
                        (IDeviceStatusDebugViewVM)new ForcePlateDebugVM(forcePlateVM, settings),
                    IHardwareDevicePressurePadVM pressurePadVM =>
                        new DeviceStatusDebugViewPressurePadVM(pressurePadVM),
                    _ => throw new ArgumentOutOfRangeException(nameof(v))
                };
            }))
            .DisposeMany();

        // Bind assigns _devicesStatusDebugVMs during the constructor, so the property is never
        // null afterwards.
        _cd.Add(
            devices
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .Bind(out _devicesStatusDebugVMs)
                .Subscribe()
        );
    }

    public ReadOnlyObservableCollection<IDeviceStatusDebugViewVM> DevicesStatusDebugVMs => _devicesStatusDebugVMs;

    public void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            // Ends the pipeline, which lets DisposeMany dispose the device view models still held.
            _cd.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
