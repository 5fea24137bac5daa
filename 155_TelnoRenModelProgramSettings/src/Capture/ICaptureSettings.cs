/*
 * Contract shared by CaptureSettings and CaptureSettingsStress. It exposes only the typed values,
 * not the XML string proxies or the SettingsChanged event, so code holding just this interface
 * cannot subscribe to changes.
 */
using System;

namespace TelnoRen.Model.ProgramSettings.Capture
{
    public interface ICaptureSettings
    {
        TimeSpan CaptureCoolDown { get; set; }

        CaptureModeEnum CaptureMode { get; set; }

        TimeSpan DurationAfterTrigger { get; set; }

        TimeSpan DurationBeforeTrigger { get; set; }

        TimeSpan ForceplateTimeout { get; set; }

        double InstantReplayRate { get; set; }

        int InstantReplayUpdateRateMilliseconds { get; set; }

        TimeSpan LaunchMonitorTimeout2 { get; set; }

        TimeSpan MinPressurePadBufferLength { get; set; }

        bool UseJumpOffTrigger { get; set; }

        bool ShowJumpOffTriggerOption { get; set; }

        TimeSpan VideoBufferLength2 { get; set; }

        TimeSpan VideoCaptureTimeout { get; set; }

        bool WriteVideoFrameTimestamps { get; set; }
    }
}
