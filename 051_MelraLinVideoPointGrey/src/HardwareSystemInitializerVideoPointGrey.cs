/*
 * Initializes the PointGrey hardware system by loading its native library through
 * PointGreyNativeLibLoader.
 */
using MelraLin.Collect.Core;

namespace MelraLin.Video.PointGrey;

public sealed class HardwareSystemInitializerVideoPointGrey : HardwareSystemInitializerBase
{
    protected override bool InitializeInternal()
        => PointGreyNativeLibLoader.Initialize();
}
