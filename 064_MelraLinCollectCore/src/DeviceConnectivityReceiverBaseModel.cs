/*
 * Creates receivers for device ids by asking the hardware systems whose types include the id's
 * type. Systems are tried in list order, and the first non-null receiver wins.
 */
using System.Diagnostics.CodeAnalysis;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Extensions;

namespace MelraLin.Collect.Core;

[SuppressMessage("ReSharper", "MethodSupportsCancellation")]
public abstract class DeviceConnectivityReceiverBaseModel<TType, TId, TAddress, TReceiver>
    : DeviceConnectivityBaseModel<TType, TId, TAddress>,
        IReceiverFactory<TId, TReceiver>
    where TId : IHardwareDeviceIdentifier<String, TType>
    where TAddress : struct
{
    protected DeviceConnectivityReceiverBaseModel(IHardwareSystem<TType, TId, TAddress>[] hardwareSystems) : base(hardwareSystems)
    {
    }

    public virtual TReceiver TryCreateReceiver(TId id)
    {
        var systems = HardwareSystems.Items
            .Where(v => v.Types.Contains(id.Type))
            .ToList();

        // No system lists the id's type, so the id itself is rejected as out of range.
        if (systems.Count == 0)
            throw new ArgumentOutOfRangeException(nameof(id), "Can't find matching hardware system for id")
                .AddData(id, "id");

        foreach (var hardwareSystemReceiver in systems.OfType<IHardwareSystemReceiver<TType, TId, TAddress, TReceiver>>())
        {
            TReceiver receiverOrNull = hardwareSystemReceiver.ReceiverFactory.TryCreateReceiver(id);
            if (receiverOrNull != null)
                return receiverOrNull;
        }

        // Reached when matching systems exist but none offers a receiver factory or every factory
        // returned null; this is reported as an unavailable device, not a bad id.
        throw new DeviceUnavailableException($"No receiver could be created for {id}.")
            .AddData(id, nameof(id));
    }
}
