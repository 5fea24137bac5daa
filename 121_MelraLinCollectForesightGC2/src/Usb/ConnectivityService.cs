/*
 * Tracks which Foresight GC2 launch monitors are attached over USB and hands out receivers for
 * them. The constructor runs the initializer and, if it succeeds, registers UsbCallback with the
 * native SDK. A status-changed event then triggers Update, which probes monitor indexes and diffs
 * the connected addresses into the _devices cache. Devices republishes that cache as a live list
 * of identifiers. TryGetAddress and TryCreateReceiver read the cache under the same lock Update
 * holds while editing it. Every other SDK event is forwarded unchanged through SdkEvent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using DynamicData;

using MelraLin.Collect.Core;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using System.Runtime.InteropServices;

namespace MelraLin.Collect.ForesightGC2.Usb;

public sealed class
    ConnectivityService
    : IHardwareSystemConnectivityService<LaunchMonitorTypeEnum,
        LaunchMonitorIdentifier,
        LaunchMonitorAddress>, IHardwareSystemReceiverFactory<LaunchMonitorIdentifier, ILaunchMonitorReceiver>
{

    // Up to three GC2s can be connected at a time. 
    // However, for simplicity we provide a large value in this enumeration.
    private const int MaxSupportedDevices = 100;

    // We need to maintain a local reference of the callback, 
    // otherwise it will be garbage collected
    private readonly ForesightUsbDeviceSdk.FsEventCallback _fsEventCallback;

    private bool _isDisposed;

    /// <summary>
    /// The cache key is AddressToIdentifier of the address, so the key carries the address text
    /// (the SDK index), not the serial number: address "0" is keyed as identifier "0".
    /// </summary>
    private readonly SourceCache<LaunchMonitorAddress, LaunchMonitorIdentifier>
        _devices = new(AddressToIdentifier);

    public LaunchMonitorTypeEnum[] Types { get; } =
    [
        LaunchMonitorTypeEnum.ForesightGC2
    ];

    public ConnectivityService(
        Initializer initializer)
    {
        ArgumentNullException.ThrowIfNull(initializer);
        // Each cached address is projected to its identifier and the keys are dropped, so
        // subscribers see adds and removes made by Update's EditDiff.
        Devices = _devices
            .Connect()
            .Transform(AddressToIdentifier)
            .RemoveKey()
            .AsObservableList();
        _fsEventCallback = new ForesightUsbDeviceSdk.FsEventCallback(UsbCallback);
        // If initialization fails, no callback is registered, so Devices changes only when Update
        // is called directly.
        if (initializer.Initialize())
        {
            // Register the callback right away
            var registrationResult = ForesightUsbDeviceSdk.SetEventCallback(_fsEventCallback);

            // A failed registration is logged rather than thrown, so construction still succeeds
            // but no status events will arrive.
            if (registrationResult != ForesightUsbDeviceSdk.FS_SUCCESS)
            {
                Log.Collect.Error($"SetEventCallback failed with return code {registrationResult}");
            }
        }
    }

    public event Action<ForesightUsbDeviceSdk.SimulatorEventId, IntPtr>? SdkEvent;

    public IObservableList<LaunchMonitorIdentifier> Devices { get; }

    /// <summary>
    /// Turns address text back into the SDK index that Update used, e.g. "2" gives 2; a null
    /// address throws ArgumentException and non-numeric text makes int.Parse throw.
    /// </summary>
    public static int AddressToIndex(LaunchMonitorAddress address)
    {
        if (address.Address is null)
            throw new ArgumentException("Malformed address", nameof(address)).AddData(address);
        return int.Parse(address.Address);
    }

    /// <summary>
    /// Safe to call repeatedly; the finally block marks the instance disposed even if unregistering
    /// or disposing the cache throws, so a later call does not retry.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;
        try
        {
            // Unregister the callback
            ForesightUsbDeviceSdk.SetEventCallback(null!);
            _devices.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Returns null when the identifier is not in the cache at this moment; otherwise the receiver
    /// gets this service, the identifier and the matching address.
    /// </summary>
    public ILaunchMonitorReceiver? TryCreateReceiver(
        LaunchMonitorIdentifier identifier)
    {
        var address = TryGetAddress(identifier);
        if (address is null)
            return null;
        var metadata = new LaunchMonitorMetadata(identifier);
        return new Receiver(this, identifier, address.Value, metadata);
    }

    public LaunchMonitorAddress? TryGetAddress(
        LaunchMonitorIdentifier identifier)
    {
        lock (_devices)
        {
            // The cast to a nullable address makes FirstOrDefault return null when nothing
            // matches, instead of a default address.
            return _devices.Items
                .Where(v => AddressToIdentifier(v).Equals(identifier))
                .Select(v => (LaunchMonitorAddress?)v)
                .FirstOrDefault();
        }
    }

    public void Update()
    {
        var connectedItems = new Dictionary<LaunchMonitorAddress, LaunchMonitorIdentifier>();
        // Indexes are probed from 0 upward, and the first FS_NO_LAUNCH_MON ends the scan; if index
        // 1 reports it, index 2 is never probed.
        for (var index = 0; index < MaxSupportedDevices; index++)
        {
            var status = new ForesightUsbDeviceSdk.LaunchMonitorStatus();
            var result = ForesightUsbDeviceSdk.GetLaunchMonitorStatus(index, ref status);
            if (result == ForesightUsbDeviceSdk.FS_NO_LAUNCH_MON)
            {
                break;
            }

            // Error codes and non-connected statuses are only logged, so that index is left out
            // and any device cached there is removed by the diff below.
            if (result != ForesightUsbDeviceSdk.FS_SUCCESS)
            {
                Log.Collect.Warn($"Error code when retrieving status of launch monitor at index {index}: {result}");
            }
            else if (status.StatusFlags != ForesightUsbDeviceSdk.LM_STATUS_CONNECTED)
            {
                Log.Collect.Warn($"Not connected devices at index {index}");
            }
            else
            {
                Log.Collect.Debug(
                    $"Status from GC2: Firmware version: {status.FirmwareVers}, serial number: {status.SerialNum}, hardware version: {status.HardwareVers}, status flags: {status.StatusFlags}, launch monitor index: {status.LMIndex}");
                // The index is formatted with the invariant culture so AddressToIndex can parse it
                // back.
                var address = new LaunchMonitorAddress(
                    index.ToString(CultureInfo.InvariantCulture),
                    LaunchMonitorTypeEnum.ForesightGC2);
                var identifier = new LaunchMonitorIdentifier(status.SerialNum,
                    LaunchMonitorTypeEnum.ForesightGC2);
                connectedItems[address] = identifier;
            }
        }

        lock (_devices)
        {
            // EditDiff makes the cache hold exactly these addresses, matching existing entries by
            // derived identifier; only the dictionary keys are passed in.
            _devices.EditDiff(connectedItems.Keys,
                    (a, b) => AddressToIdentifier(a).Equals(AddressToIdentifier(b)));
        }
    }

    private static LaunchMonitorIdentifier AddressToIdentifier(
        LaunchMonitorAddress address)
    {
        if (address.Address is null)
            throw new ArgumentException("Malformed address", nameof(address)).AddData(address);
        return new LaunchMonitorIdentifier(address.Address,
            LaunchMonitorTypeEnum.ForesightGC2);
    }

    /// <summary>
    /// Invoked by native code with a pointer to the event data; the first four bytes hold the event
    /// id, matching EventID at offset 0 of SimulatorEventInfo. The context argument is ignored and
    /// FS_SUCCESS is always returned.
    /// </summary>
    private int UsbCallback(IntPtr pEventInfo, IntPtr context)
    {
        // Get event id out of the incoming unmanaged pointer
        var eventId = (ForesightUsbDeviceSdk.SimulatorEventId)Marshal.ReadInt32(pEventInfo);
        switch (eventId)
        {
            case ForesightUsbDeviceSdk.SimulatorEventId.LaunchMonitorStatusChanged:
                // Since we are interested in connection/disconnection of devices,
                // this event means the underlying USB endpoints have changed.
                // In this simple case, we do not actually care what changed, we just
                // need to rescan the list of launch monitors that are available.
                Update();
                break;
            default:
                // Provide transparent access to other event types
                SdkEvent?.Invoke(eventId, pEventInfo);
                break;
        }

        return ForesightUsbDeviceSdk.FS_SUCCESS;
    }
}
