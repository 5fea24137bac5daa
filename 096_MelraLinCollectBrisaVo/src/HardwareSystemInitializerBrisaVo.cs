/*
 * Needs no BrisaVo-specific setup, so initialization always reports success.
 */
using MelraLin.Collect.Core;

namespace MelraLin.Collect.BrisaVo;

public sealed class HardwareSystemInitializerBrisaVo : HardwareSystemInitializerBase
{
    protected override bool InitializeInternal()
    {
        return true;
    }
}
