using DynamicData;
using MelraLin.Collect.Core.ForcePlate;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.ForcePlate;

/// <summary>
/// This class is used to enable replay scenarios for force plate. In theory
/// this is only needed when replaying recorded files, where the data has been
/// streamed from an actual force plate. However to make the design simple, this
/// is also used to represent forceplate mock data where we dynamically change
/// the data over time.
/// </summary>
public sealed class HardwareSystemConnectivityServiceForcePlateFake :
    Core.HardwareSystemConnectivityServiceBase<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress>,
    IForcePlateConnectivityService
{
    bool _isDisposed;

    // Dynamically enabled and disable devices when calls are made to add or
    // remove devices
    readonly SourceList<ForcePlateConnectionInfo> _devices = new();

    public HardwareSystemConnectivityServiceForcePlateFake(ForcePlateDeviceType deviceType,
                                                           params ForcePlateConnectionInfo[] devices) : base(deviceType)
    {
        Type = deviceType;

        // A null array leaves the list empty; passing no devices at all gives an empty array, not
        // null.
        if (devices != null) _devices.AddRange(devices);
    }

    /// <summary>
    /// Each read builds a new projected list from the source, so subscribers see later additions
    /// and removals; the identifier is taken from each connection info as it arrives.
    /// </summary>
    public override IObservableList<ForcePlateIdentifier> Devices => _devices
                                                                    .Connect()
                                                                    .Transform(
                                                                         connectionInfo
                                                                             => connectionInfo.Identifier)
                                                                    .AsObservableList();

    public ForcePlateDeviceType Type { get; set; }

    /// <summary>
    /// Guarded so a second call does nothing; the flag is set in the finally so the base is
    /// disposed and the instance marked even if disposing the device list throws.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed) return;

        try
        {
            _devices.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Returns the address of the device with the given identifier, or null if
    /// the device is not known.
    /// </summary>
    public override ForcePlateAddress? TryGetAddress(ForcePlateIdentifier identifier)
    {
        // Casting the address to nullable makes FirstOrDefault yield null rather than a default
        // address when no identifier matches; the first match wins if identifiers repeat.
        ForcePlateAddress? result = _devices
                                       .Items
                                       .Where(x => x.Identifier.Equals(identifier))
                                       .Select(x => (ForcePlateAddress?)x.Address)
                                       .FirstOrDefault();
        return result;
    }

    /// <summary>
    /// Removes only the first device whose identifier matches. Throws ArgumentException when none
    /// matches, so callers must not remove the same device twice.
    /// </summary>
    public void RemoveDevice(ForcePlateIdentifier identifier)
    {
        int index = -1;
        int cur = 0;

        foreach (ForcePlateConnectionInfo i in _devices.Items)
        {
            if (i.Identifier.Equals(identifier))
            {
                index = cur;
                break;
            }

            cur++;
        }

        if (index == -1)
            throw new
                ArgumentException($"Could not remove the item with id {identifier} since it is not part of the devices");
        _devices.RemoveAt(index);
    }

    /// <summary>
    /// Clearing an empty list is allowed and does not throw, unlike removing a single unknown
    /// device.
    /// </summary>
    public void RemoveAllDevices() { _devices.Clear(); }
}
