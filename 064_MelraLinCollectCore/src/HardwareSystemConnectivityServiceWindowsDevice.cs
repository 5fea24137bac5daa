using System.Linq.Expressions;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Win32.DeviceManagement;
using MelraLin.Win32.DeviceManagement.DeviceClasses;
using MelraLin.Win32.SystemEnvironment;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.Core;

/// <summary>
/// Base for services that track one device type through Windows device notifications. Subclasses
/// supply Devices, address lookup and the FilterDevice rule.
/// </summary>
public abstract class
    HardwareSystemConnectivityServiceWindowsDevice<TDeviceType, TDeviceIdentifier, TAddress> : IHardwareSystemConnectivityService<
    TDeviceType, TDeviceIdentifier, TAddress>
    where TAddress : struct
{
    private bool _isDisposed;

    protected HardwareSystemConnectivityServiceWindowsDevice(IWindowsDeviceModel windowsDeviceModel,
        TDeviceType type)
        : this(windowsDeviceModel, type, DeviceInterfaceClasses.UsbDevice)
    {
    }

    protected HardwareSystemConnectivityServiceWindowsDevice(IWindowsDeviceModel windowsDeviceModel,
        TDeviceType type, DeviceClassInfo deviceClassInfo)
    {
        if (deviceClassInfo == null) throw new ArgumentNullException(nameof(deviceClassInfo));
        Type = type;
        // FilterDevice is passed as a delegate before any derived constructor body has run.
        WindowsDevices = windowsDeviceModel.CreateDeviceChangeSet(deviceClassInfo, FilterDevice)
            .Catch<IChangeSet<DeviceInfo>, Exception>(a =>
            {
                // A failing device stream is logged and replaced by an empty one, so the error
                // never reaches consumers and the list stops receiving changes.
                Log.Collect.Error(a, $"Error when listening on the {nameof(WindowsDevices)} property");
                return Observable.Empty<IChangeSet<DeviceInfo>>();
            }).AsObservableList();
    }

    /// <summary>
    ///     the <see cref="IWindowsDeviceModel" /> tracking all devices, may be overlapping the <see cref="Devices" /> source
    /// </summary>
    public IObservableList<DeviceInfo> WindowsDevices { get; }

    /// <summary>
    ///     the <see cref="TDeviceType" /> of the devices tracked by this instance
    /// </summary>
    public TDeviceType Type { get; }

    /// <summary>
    /// This is always a single-element array of Type, built anew on each read.
    /// </summary>
    public TDeviceType[] Types => new[] { Type };
    public abstract IObservableList<TDeviceIdentifier> Devices { get; }
    public abstract TAddress? TryGetAddress(TDeviceIdentifier identifier);

    /// <summary>
    ///     called for each device inside the <see cref="WindowsDevices" /> change set to determine which devices will be
    ///     included in this tracking service
    /// </summary>
    protected abstract bool FilterDevice(DeviceInfo device);

    public virtual void Dispose()
    {
        // Repeated calls do nothing. The flag is set in finally, so a throwing list dispose is not
        // attempted again.
        if (_isDisposed) return;
        try
        {
            WindowsDevices.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
