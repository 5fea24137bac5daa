/*
 * Builds a streamer for a video source id. It looks the id up among the connectivity service's
 * current devices and passes the matched device, with the shared clock factory, to the injected
 * creation delegate.
 */
using System.Linq;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Time;

namespace MelraLin.Video.Core;

public sealed class VideoSystemStreamerFactory : IHardwareSystemStreamerFactory<VideoSourceIdentifier, VideoStreamerBase>
{
    private readonly IPrecisionClockFactory _clockFactory;
    private readonly IHardwareSystemConnectivityServiceVideo _connectivityService;

    private readonly Func<VideoSourceIdentifier, IPrecisionClockFactory, VideoStreamerBase> _func;

    public VideoSystemStreamerFactory (Func<VideoSourceIdentifier, IPrecisionClockFactory, VideoStreamerBase> func,
        IHardwareSystemConnectivityServiceVideo connectivityService,
        IPrecisionClockFactory clockFactory)
    {
        _func = func ?? throw new ArgumentNullException(nameof(func));
        _connectivityService = connectivityService ?? throw new ArgumentNullException(nameof(connectivityService));
        _clockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));
    }


    public VideoStreamerBase TryCreateStreamer (VideoSourceIdentifier identifier)
    {
        // Both failure paths throw rather than return null, and the default id is rejected before
        // any lookup.
        if (identifier.Equals(default(VideoSourceIdentifier)))
        {
            throw new ArgumentException("Can not create streamer for default id", nameof(identifier));
        }

        // The device object from the service list is passed on, not the caller's identifier, and
        // the first match wins.
        var device = _connectivityService.Devices.Items.FirstOrDefault(v => v.Equals(identifier));
        if (device == null)
        {
            throw new ArgumentException("Could not find device", nameof(identifier))
                .AddData(identifier, nameof(identifier));
        }

        return _func(device, _clockFactory);
    }
}
