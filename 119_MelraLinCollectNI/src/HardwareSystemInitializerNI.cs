/*
 * Registers the NI SDK assembly resolver as initialization and always reports success.
 */
using MelraLin.Collect.Core;

namespace MelraLin.Collect.NI;

public sealed class HardwareSystemInitializerNI : HardwareSystemInitializerBase
{
    protected override bool InitializeInternal()
    {
        NISDK.InitializeSDK();
        return true;
    }
}
