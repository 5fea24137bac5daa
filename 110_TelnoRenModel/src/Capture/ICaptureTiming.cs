/*
 * Gives the capture settings and turns a trigger time into the intervals used for capturing and
 * for checking data.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.Utils.Types;
using TelnoRen.Model.ProgramSettings.Capture;

namespace TelnoRen.Model.Capture
{
    public interface ICaptureTiming
    {
        TimeInterval GetCaptureTimeInterval(TimeSpan systemTriggerPoint);

        TimeInterval GetCheckDataInterval(TimeSpan triggerPoint);

        ICaptureSettingsVolatile SettingsVolatile { get; }
        ICaptureSettings Settings { get; }
    }
}
