using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Win32.SystemEnvironment;
using NationalInstruments.DAQmx;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;

namespace MelraLin.Collect.NI;

/// <summary>
/// Reports the two USB-9237 modules as one force plate whose identifier is their serial numbers
/// joined by a comma.
/// </summary>
public sealed class HardwareSystemConnectivityServiceNI
    : HardwareSystemConnectivityServiceWindowsDevice<ForcePlateDeviceType, ForcePlateIdentifier>,
        IForcePlateConnectivityService
{
    private readonly SourceList<ForcePlateIdentifier> _devices;
    private readonly IDisposable _subscriber;
    private bool _isDisposed;

    public HardwareSystemConnectivityServiceNI(IWindowsDeviceModel windowsDeviceModel)
        : base(windowsDeviceModel, ForcePlateDeviceType.NI9237)
    {
        _devices = new SourceList<ForcePlateIdentifier>();
        Log.Collect.Debug($"There are {WindowsDevices.Count} identified devices ");

        // Each added Windows device triggers a full re-query of the DAQ system after five seconds,
        // so the device list is rebuilt from the SDK rather than from the added item.
        _subscriber = WindowsDevices
            .Connect()
            .Delay(5.s())
            .OnItemAdded(v =>
            {
                // The SDK check registers the resolver before any DAQmx call below.
                if (!IsSdkAvailable())
                    return;

                _devices.Edit(l =>
                {
                    // Sorting makes the joined identifier the same whatever order the SDK lists
                    // the modules in, so the check below sees an unchanged item instead of a new one.
                    var serialNumbers = GetAvailableDeviceSerialNumbers().OrderBy(x => x).ToList();
                    // With any count other than two the list is emptied, so a single plate is only
                    // ever published for exactly two modules.
                    if (serialNumbers.Count != 2)
                    {
                        Log.Collect.Warn(
                            $"Expected exactly 2 devices, but SDK reported {serialNumbers.Count}. Skipping."
                        );
                        l.Clear();
                        return;
                    }

                    Log.Collect.Info("Found 2 NI devices with serial numbers: " + string.Join(", ", serialNumbers));
                    var identifier = ToIdentifier(string.Join(",", serialNumbers));
                    // The list holds at most this one item: it is replaced only when it differs.
                    if (!l.SequenceEqual(new[] { identifier }))
                    {
                        l.Clear();
                        l.Add(identifier);
                    }
                });
            })
            .OnItemRemoved(v =>
            {
                // Removal checks the live SDK count instead of the removed item; dropping below
                // two modules withdraws the plate.
                if (DaqSystem.Local.Devices.Length < 2)
                    _devices.Clear();
            })
            .SubCatchLog();
    }

    public override IObservableList<ForcePlateIdentifier> Devices => _devices;

    public List<string> GetAvailableDeviceSerialNumbers()
    {
        var list = new List<string>();
        // Every device is opened to read its serial, which is formatted invariantly so identifiers
        // match across cultures.
        foreach (var name in DaqSystem.Local.Devices)
        using (var device = DaqSystem.Local.LoadDevice(name))
            list.Add(device.SerialNumber.ToString(CultureInfo.InvariantCulture));
        return list;
    }

    public override void Dispose()
    {
        if (_isDisposed)
            return;
        // The finally block runs base disposal and sets the flag even if disposing the list or
        // subscription throws.
        try
        {
            _devices.Dispose();
            _subscriber.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    /// <summary>
    ///     This method selects the devices that will later be available for the GetDevices method.
    ///     We use only NI_USB_9237 devices (NI DAQ device).
    ///     Using the device model name nomenclature in the Windows device tree.
    /// </summary>
    protected override bool FilterDevice(DeviceInfo device)
    {
        return device.FriendlyNameOrDescription.Equals(
            "USB-9237",
            StringComparison.OrdinalIgnoreCase
        );
    }

    private ForcePlateIdentifier ToIdentifier(string arg)
    {
        return new ForcePlateIdentifier(arg, Type);
    }

    /// <summary>
    /// Registers the SDK's assembly resolver, then reports whether the SDK can be used; false when
    /// it is not available or the NI runtime is not installed.
    /// </summary>
    private static bool IsSdkAvailable()
    {
        // The assembly resolver must be registered before any DAQmx type is touched, or loading
        // the runtime libraries can fail.
        NISDK.InitializeSDK();

        try
        {
            return NISDK.IsAvailable();
        }
        catch (System.IO.FileNotFoundException)
        {
            // If the NI runtime isn't installed, DAQ queries can throw early.
            // Treat this as "device not available" rather than a hard failure.
            return false;
        }
    }

    public ForcePlateAddress? TryGetAddress(ForcePlateIdentifier identifier)
    {
        // A null identifier is a caller error and throws, while every other mismatch returns null.
        if (identifier.Identifier == null)
            throw new ArgumentException(
                "Identifier is null",
                nameof(identifier)
            ).AddVar(() => identifier);

        if (!IsSdkAvailable())
            return null;

        var serialNumbers = GetAvailableDeviceSerialNumbers();
        var identifiers = identifier.Identifier.Split(',');
        // One serial, or an empty string, cannot describe a two-module plate.
        if (identifiers.Length < 2)
            return null;

        if (identifiers.Length > 2)
        {
            Log.Collect.Warn(
                $"Too many NI DAQ-mx devices connected. Expected exactly two, one for vertical channels and one for horizontal channels. We got {serialNumbers.Count}"
            );
            return null;
        }

        // Both serials must be present right now; if either module is unplugged, no address is
        // returned.
        foreach (var n in identifiers)
        {
            if (!serialNumbers.Contains(n))
                return null;
        }

        return new ForcePlateAddress(identifier.Identifier, Type);
    }
}
