/*
 * Supplies much tighter capture timings than the real set: 120 ms maximum delay, 5 ms updates, and
 * 10 ms buffering progress.
 */
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.Utils.Types.Extensions;

namespace TelnoRen.Model.Capture;

public sealed class CaptureSettingsVolatileStress : ICaptureSettingsVolatile
{
    public TimeSpan MaxVideoAndDataDelay => 120.ms();

    public TimeSpan UpdateInterval => 5.ms();

    public TimeSpan BufferingProgressInterval => 10.ms();
}
