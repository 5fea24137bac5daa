/*
 * Maps a trigger point to the capture time interval and to the interval used for data checks, and
 * exposes capture settings.
 */
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.Utils.Types;

namespace TelnoRen.Model.Interfaces.Capture;

public interface ICaptureTimingModel
{
    TimeInterval GetCaptureTimeInterval(TimeSpan systemTriggerPoint);

    TimeInterval GetCheckDataInterval(TimeSpan triggerPoint);

    ICaptureSettingsVolatile SettingsVolatile { get; }

    MotionCatalyst.Settings.Capture.ICaptureSettings Settings { get; }
}
