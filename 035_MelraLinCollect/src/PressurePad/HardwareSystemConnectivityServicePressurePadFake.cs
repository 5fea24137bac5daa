/*
 * Holds a fixed, in-memory set of pressure pad connection records and serves it as a connectivity
 * service. Identifiers are exposed as an observable list derived from the source list, addresses
 * are looked up by identifier, and devices can be removed one at a time or all at once.
 */
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.PressurePad;

public sealed class HardwareSystemConnectivityServicePressurePadFake :
    HardwareSystemConnectivityServiceBase<
        PressurePadDeviceType,
        PressurePadIdentifier,
        PressurePadAddress
    >,
    IPressurePadConnectivityService,
    IDisposable
{
    private bool _isDisposed;

    private readonly SourceList<PressurePadConnectionInfo> _devices = new();

    public HardwareSystemConnectivityServicePressurePadFake(
        PressurePadDeviceType deviceType,
        params PressurePadConnectionInfo[] devices)
        : base(deviceType)
    {
        Type = deviceType;
        // A null params array, passed explicitly, leaves the list empty instead of throwing.
        if (devices is not null)
            _devices.AddRange(devices);
    }

    /// <summary>
    /// Each read builds a new projected list connected to the source, so it follows later removals.
    /// </summary>
    public override IObservableList<PressurePadIdentifier> Devices => _devices.Connect()
        .Transform(connectionInfo => connectionInfo.Identifier)
        .AsObservableList();

    public PressurePadDeviceType Type { get; set; }

    /// <inheritdoc />
    public override void Dispose()
    {
        if (_isDisposed)
            return;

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
    /// With duplicate identifiers the first match wins; with no match the address type's default is
    /// returned.
    /// </summary>
    public override PressurePadAddress? TryGetAddress(PressurePadIdentifier identifier)
        => _devices.Items
            .Where(x => x.Identifier.Equals(identifier))
            .Select(x => x.Address)
            .DefaultIfEmpty()
            .FirstOrDefault();

    public void RemoveDevice(PressurePadIdentifier identifier)
    {
        var index = -1;
        var i = 0;
        foreach (var pressurePadConnectionInfo in _devices.Items)
        {
            if (pressurePadConnectionInfo.Identifier.Equals(identifier))
            {
                index = i;
                break;
            }

            i++;
        }

        // Only the first matching entry is removed, and a missing identifier throws instead of
        // being ignored.
        if (index == -1) throw new ArgumentException($"Could not remove the item with id {identifier} since it is not part of the devices");

        _devices.RemoveAt(index);
    }

    public void RemoveAllDevices()
    {
        _devices.Clear();
    }
}
