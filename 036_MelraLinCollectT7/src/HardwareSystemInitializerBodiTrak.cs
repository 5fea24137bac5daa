/*
 * Reports initialization as successful without calling the SDK or doing any other work.
 */
using MelraLin.Collect.Core;

namespace MelraLin.Collect.T7;

public sealed class HardwareSystemInitializerBodiTrak : HardwareSystemInitializerBase
{
    protected override bool InitializeInternal()
    {
        return true;
    }
}
