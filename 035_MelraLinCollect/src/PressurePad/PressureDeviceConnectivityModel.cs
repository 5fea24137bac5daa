using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Utilities;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.PressurePad;

#pragma warning disable S101

/// <summary>
///     The "brains" behind communicating with Pressure Pads. This class will take care of reacting to plug events
///     and connect to the HardwareSystem objects, which can be members of this class.
/// </summary>
public sealed class PressureDeviceConnectivityModel(
    IHardwareSystem<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress>[] hardwareSystems) :
    DeviceConnectivityStreamerBaseModel<
        PressurePadDeviceType,
        PressurePadIdentifier,
        PressurePadAddress,
        IPressurePadStreamer>(
        hardwareSystems),
    IPressureDeviceConnectivityModel
{
    /// <summary>
    /// Owned subscriptions are released before the base class is disposed.
    /// </summary>
    private readonly DisposableGroup _subs = new();
    private bool _isDisposed;

    /// <inheritdoc />
    public override void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            _subs.Dispose();
        }
        finally
        {
            // The base class is disposed even if disposing _subs throws. After that the object
            // counts as disposed, and repeated calls do nothing.
            base.Dispose();
            _isDisposed = true;
        }
    }
}
