/*
 * Converts a frame's hi/lo timestamp into a TimeSpan using the camera's tick frequency. The
 * frequency is read once from the handle when the context is built, so the handle must be usable
 * at that point or the read throws.
 */
using System;
using MelraLin.Video.Common;
using MelraLin.Video.PvApi.Interop;

namespace MelraLin.Video.PvApi;

public sealed class ProsilicaTimestampContext : ITimestampContext<tFrame>
{
    private readonly ulong _timestampFrequency;

    public ProsilicaTimestampContext(tPvHandle handle)
    {
        _timestampFrequency = handle.GetUIntAttribute("TimeStampFrequency");
    }

    public TimeSpan ParseCameraTime(tFrame cameraTimestamp)
    {
        return ProsilicaUtils.ParseCameraTimeHiLo(_timestampFrequency, cameraTimestamp.TimestampHi,
            cameraTimestamp.TimestampLo);
    }
}
