/*
 * Initializes Prosilica GigE video hardware; the internal step loads the native library and
 * reports whether loading succeeded.
 */
using MelraLin.Collect.Core;
using MelraLin.DomainModel.Video;
using MelraLin.Video.PvApi.Interop;
using MotionCatalyst.Logging;

namespace MelraLin.Video.PvApi;

public sealed class HardwareSystemInitializerVideoProsilica : HardwareSystemInitializerBase
{
    protected override bool InitializeInternal()
    {
        return ProsilicaGigENativeLibLoader.Initialize();
    }
}
