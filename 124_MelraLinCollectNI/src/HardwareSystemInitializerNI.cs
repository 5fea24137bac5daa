/*
 * Registers the NI SDK's assembly resolver once and always reports success.
 */
using MelraLin.Collect.Core;

namespace MelraLin.Collect.NI;

public class HardwareSystemInitializerNI : HardwareSystemInitializerBase
{
    protected override bool InitializeInternal()
    {
        NISDK.InitializeSDK();
        return true;
    }
}
