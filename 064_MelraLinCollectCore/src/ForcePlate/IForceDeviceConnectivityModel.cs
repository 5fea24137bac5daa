using MelraLin.MotionCatalyst.DomainModel.Collect;

namespace MelraLin.Collect.Core.ForcePlate
{
    /// <summary>
    /// The force plates of every force plate hardware system, and the streamer for one of them.
    /// </summary>
    public interface IForceDeviceConnectivityModel : IDeviceConnectivity<ForcePlateIdentifier>, IStreamerFactory<ForcePlateIdentifier, IForcePlateStreamer>
    {
    }
}
