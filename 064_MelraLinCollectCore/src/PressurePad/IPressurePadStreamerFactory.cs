namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Makes the streamer for one pressure pad of a hardware system; a device's factory returns null
/// when it cannot reach the pad.
/// </summary>
public interface IPressurePadStreamerFactory : IHardwareSystemStreamerFactory<PressurePadIdentifier, IPressurePadStreamer>
{
}
