namespace MelraLin.Collect.Core.ForcePlate
{
    /// <summary>
    /// Makes the streamer for one force plate of a hardware system; a device's factory returns
    /// null when it cannot reach the plate.
    /// </summary>
    public interface IForcePlateStreamerFactory : IHardwareSystemStreamerFactory<ForcePlateIdentifier, IForcePlateStreamer>
    {
    }
}
