/*
 * Supplies the current camera clock reading to the base offset strategy, which pairs it with the
 * precision clock. Frame timestamps are parsed by a ProsilicaTimestampContext built from the same
 * handle.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Common;
using MelraLin.Video.PvApi.Error;
using MelraLin.Video.PvApi.Interop;
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.PvApi;

public sealed class ProsilicaTimestampingStrategy : SimpleCameraSystemTimeOffsetTimestampStrategy<tFrame>
{
    private readonly tPvHandle _handle;
    private readonly ulong _timestampFrequency;

    public ProsilicaTimestampingStrategy(IPrecisionClock clock, tPvHandle handle)
        : base(clock, new ProsilicaTimestampContext(handle))
    {
        _handle = handle;
        // The frequency is read once here and reused by every ReadTimeStampFromCamera call.
        _timestampFrequency = _handle.GetUIntAttribute("TimeStampFrequency");
    }

    protected override TimeSpan ReadTimeStampFromCamera(ITimestampContext<tFrame> pointGreyTimestampContext)
    {
        // The latch freezes the counter so the Hi and Lo reads come from one instant. A failed
        // latch throws instead of returning a stale time.
        ProsilicaGigEError.ThrowExceptionForError(Pv.CommandRun(_handle, "TimeStampValueLatch"),
            "Failed to run command TimeStampValueLatch");
        var timeStampValueHi = _handle.GetUIntAttribute("TimeStampValueHi");
        var timeStampValueLo = _handle.GetUIntAttribute("TimeStampValueLo");
        return ProsilicaUtils.ParseCameraTimeHiLo(_timestampFrequency, timeStampValueHi, timeStampValueLo);
    }
}
