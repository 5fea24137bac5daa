/*
 * Creates streamers for device ids by asking the hardware systems whose types include the id's
 * type, taking the first non-null streamer in list order. An unknown type throws, but failing to
 * create a streamer only logs a warning and yields default.
 */
using System.Diagnostics.CodeAnalysis;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.Core;

[SuppressMessage("ReSharper", "MethodSupportsCancellation")]
public abstract class DeviceConnectivityStreamerBaseModel<TType, TId, TAddress, TStreamer>
    : DeviceConnectivityBaseModel<TType, TId, TAddress>, 
        IStreamerFactory<TId, TStreamer>
    where TId : IHardwareDeviceIdentifier<String, TType>
    where TAddress : struct
{
    protected DeviceConnectivityStreamerBaseModel(IHardwareSystem<TType, TId, TAddress>[] hardwareSystems) : base(hardwareSystems)
    {
    }

    public virtual TStreamer? TryCreateStreamer(TId id)
    {
        var systems = HardwareSystems.Items
            .Where(v => v.Types.Contains(id.Type))
            .ToList();

        if (systems.Count == 0)
            throw new ArgumentOutOfRangeException(nameof(id), "Can't find matching hardware system for id")
                .AddData(id, "id");

        // Systems that match the type but lack streamer support are skipped by OfType.
        foreach (var hardwareSystemStreamer in systems.OfType<IHardwareSystemStreamer<TType, TId, TAddress, TStreamer>>())
        {
            TStreamer? streamerOrNull = hardwareSystemStreamer.StreamerFactory
                .TryCreateStreamer(id);
            if (streamerOrNull != null)
                return streamerOrNull;
        }

        Log.Collect.Warn($"No hardware system could create a streamer for {id}; the device is no longer available.");
        // Default is null when TStreamer is a reference type, so callers must check the result.
        return default;
    }
}
