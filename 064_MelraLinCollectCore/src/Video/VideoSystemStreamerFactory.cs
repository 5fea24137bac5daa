/*
 * Creates a video streamer for an identifier, but only if that identifier is among the devices the
 * connectivity service currently lists. The matching is delegated to the identifier's Equals, and
 * construction is delegated to the injected function.
 */
using System;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Collect;

namespace MelraLin.Collect.Core.Video;

public sealed class VideoSystemStreamerFactory(
    Func<VideoSourceIdentifier, VideoStreamerBase> func,
    IHardwareSystemConnectivityServiceVideo connectivityService)
    : IHardwareSystemStreamerFactory<VideoSourceIdentifier, VideoStreamerBase>
{
    private readonly Func<VideoSourceIdentifier, VideoStreamerBase> _func = func ?? throw new ArgumentNullException(nameof(func));
    private readonly IHardwareSystemConnectivityServiceVideo _connectivityService = connectivityService ?? throw new ArgumentNullException(nameof(connectivityService));

    public VideoStreamerBase TryCreateStreamer(VideoSourceIdentifier identifier)
    {
        // The default identifier is rejected outright instead of being looked up.
        if (identifier.Equals(default(VideoSourceIdentifier)))
        {
            throw new ArgumentException("Can not create streamer for default id", nameof(identifier));
        }

        // Scan current devices to see if we have a match
        var device = _connectivityService.Devices.Items.FirstOrDefault(v => v.Equals(identifier));
        // Returns null when no listed device matches. Otherwise it passes the listed device
        // instance, not the caller's identifier, to the factory function.
        return device is null ? null : _func(device);
    }
}
