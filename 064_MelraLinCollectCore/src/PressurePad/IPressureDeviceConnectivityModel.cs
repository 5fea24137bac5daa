using MelraLin.MotionCatalyst.DomainModel.Collect;

namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// The pressure pads of every pressure pad hardware system, and the streamer for one of them.
/// </summary>
public interface IPressureDeviceConnectivityModel : IDeviceConnectivity<PressurePadIdentifier>, IStreamerFactory<PressurePadIdentifier, IPressurePadStreamer>
{
}
