/*
 * Builds AxioForce force plate streamers on request. It asks the connectivity service for the
 * plate's address, and when both that address and the native wrapper exist it creates a streamer
 * bound to the address, the shared wrapper and the schedulers; otherwise it returns null.
 */
using System;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Rx;

namespace MelraLin.Collect.AxioForce;

public sealed class ForcePlateStreamerFactoryAxioForce : IForcePlateStreamerFactory
{
    private readonly IForcePlateConnectivityService _connectivity;
    private readonly Wrappers.AxioForceNativeWrapper _nativeWrapper;
    private readonly ISchedulers _schedulers;

    public ForcePlateStreamerFactoryAxioForce(
        IForcePlateConnectivityService connectivity,
        Wrappers.AxioForceNativeWrapper nativeWrapper,
        ISchedulers schedulers)
    {
        _connectivity = connectivity ?? throw new ArgumentNullException(nameof(connectivity));
        // Not null-checked: HardwareSystemAxioForce passes null when wrapper setup fails, and
        // TryCreateStreamer then returns null for every identifier.
        _nativeWrapper = nativeWrapper;
        _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
    }

    public IForcePlateStreamer? TryCreateStreamer(ForcePlateIdentifier identifier)
    {
        var address = _connectivity.TryGetAddress(identifier);
        return address == null || _nativeWrapper == null
            ? default
            : new ForcePlateStreamerAxioForce(identifier, address.Value, _nativeWrapper, _schedulers);
    }
}
