/*
 * Creates the simulated camera client for a given camera count; initialization does no hardware
 * work and always reports success.
 */
using MelraLin.Collect.Core;

namespace MelraLin.Collect.Video.DebugCam;
public sealed class HardwareSystemInitializerVideoDebugCam : HardwareSystemInitializerBase
{
    public HardwareSystemInitializerVideoDebugCam(int numCameras)
    {
        Client = new DebugCamClient(numCameras: numCameras);
    }

    public DebugCamClient Client { get; }

    protected override bool InitializeInternal() => true;
}
