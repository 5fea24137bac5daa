/*
 * Creates BrisaVo streamers on demand. Each identifier is resolved to an address through the
 * shared connectivity service, and only a resolved address yields a streamer, built with the
 * factory's clock factory.
 */
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Time;

namespace MelraLin.Collect.BrisaVo;

public sealed class PressurePadStreamerFactoryBrisaVo :
    IPressurePadStreamerFactory
{
    private readonly IPrecisionClockFactory _clockFactory;
    private readonly IPressurePadConnectivityService _connectivity;

    public PressurePadStreamerFactoryBrisaVo(
        IPrecisionClockFactory clockFactory,
        IPressurePadConnectivityService connectivity
    )
    {
        _clockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));
        _connectivity = connectivity ?? throw new ArgumentNullException(nameof(connectivity));
    }

    public IPressurePadStreamer? TryCreateStreamer(
        PressurePadIdentifier identifier
    )
    {
        Log.Collect.Debug($"Creating BrisaVo instance for '{identifier}'.");

        var address = _connectivity.TryGetAddress(identifier);
        // An unresolvable identifier yields null rather than an exception, so callers must check
        // the result.
        if (address is null)
        {
            return null;
        }

        // The address is a nullable value, so Value unwraps it after the null check above.
        return new PressurePadStreamerBrisaVo(
            identifier,
            address.Value,
            _clockFactory,
            null
        );
    }
}
