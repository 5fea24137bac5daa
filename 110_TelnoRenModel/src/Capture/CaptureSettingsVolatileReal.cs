/*
 * Supplies fixed capture timings: a 500 ms maximum video-and-data delay, 100 ms updates, and
 * buffering progress on that same interval.
 */
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.Utils.Types.Extensions;

namespace TelnoRen.Model.Capture;

public sealed class CaptureSettingsVolatileReal : ICaptureSettingsVolatile
{
    public TimeSpan MaxVideoAndDataDelay => 500.ms();

    public TimeSpan UpdateInterval => 100.ms();

    public TimeSpan BufferingProgressInterval => UpdateInterval;
}
