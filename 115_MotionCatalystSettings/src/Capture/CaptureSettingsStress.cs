/*
 * Capture settings held only in memory, with their own defaults and no XML mapping: the cool-down
 * is zero, and the jump-off, force peak and COP triggers are off. It also carries three values the
 * interface does not have: DurationBeforeTrigger, DurationAfterTrigger and VideoBufferLength2.
 * Each member is a plain auto-property, so here setting a Show option never changes a Use flag,
 * unlike CaptureSettings.
 */
using MelraLin.Utils.Types.Extensions;

namespace MotionCatalyst.Settings.Capture
{
    public sealed class CaptureSettingsStress : ICaptureSettings
    {
        /// <summary>
        /// Properties not assigned here keep their type defaults: UseForcePeakTrigger,
        /// ShowForcePeakTriggerOption and WriteVideoFrameTimestamps are false, and
        /// CaptureRoutingMode is Auto, value 0.
        /// </summary>
        public CaptureSettingsStress()
        {
            DurationBeforeTrigger = TimeSpan.FromMilliseconds(150);
            DurationAfterTrigger = TimeSpan.FromMilliseconds(50);

            // Zero, where CaptureSettings uses 5 seconds.
            CaptureCoolDown = TimeSpan.FromMilliseconds(0);
            VideoCaptureTimeout = TimeSpan.FromSeconds(60);
            VideoEncodeStallTimeout = TimeSpan.FromSeconds(60);
            ForceplateTimeout = TimeSpan.FromSeconds(10);
            LaunchMonitorTimeout2 = TimeSpan.FromSeconds(25);
            // Eight seconds; CaptureSettings has no matching property.
            VideoBufferLength2 = TimeSpan.FromSeconds(8);
            MinPressurePadBufferLength = TimeSpan.FromSeconds(1);
            InstantReplayRate = 0.5;
            InstantReplayUpdateRateMilliseconds = 50;
            CaptureMode = CaptureModeEnum.MultiCaptureWithReplay;
            UseJumpOffTrigger = false;
            // Assigned after UseJumpOffTrigger, but the order has no effect because these setters
            // do not touch each other.
            ShowJumpOffTriggerOption = false;
            UseCopDistributionShiftTrigger = false;
            ShowCopDistributionShiftOption = false;
            CountdownTriggerDuration = 10.s();
            FreeMovementCaptureDuration = TimeSpan.FromSeconds(10);
        }

        public TimeSpan DurationBeforeTrigger { get; set; }
        public TimeSpan DurationAfterTrigger { get; set; }
        public TimeSpan CaptureCoolDown { get; set; }
        public TimeSpan VideoCaptureTimeout { get; set; }
        
        /// <summary>
        /// Maximum allowed time for video encoding to stall while pressure samples continue.
        /// </summary>
        public TimeSpan VideoEncodeStallTimeout { get; set; }
        public TimeSpan LaunchMonitorTimeout2 { get; set; }
        public TimeSpan ForceplateTimeout { get; set; }

        /// <summary>
        /// Show/hide the COP distribution shift trigger option in the UI.
        /// </summary>
        public bool ShowCopDistributionShiftOption { get; set; }

        public TimeSpan VideoBufferLength2 { get; set; }

        /// <summary>
        /// The "lookback buffer" duration before the capture trigger that must be available
        /// before pressure capture starts.
        /// </summary>
        public TimeSpan MinPressurePadBufferLength { get; set; }
        public int InstantReplayUpdateRateMilliseconds { get; set; }
        public double InstantReplayRate { get; set; }
        public CaptureModeEnum CaptureMode { get; set; }
        public bool UseCopDistributionShiftTrigger { get; set; }
        public bool UseJumpOffTrigger { get; set; }
        public bool UseForcePeakTrigger { get; set; }

        /// <inheritdoc />
        public bool ShowJumpOffTriggerOption { get; set; }

        /// <inheritdoc />
        public bool ShowForcePeakTriggerOption { get; set; }

        public bool WriteVideoFrameTimestamps { get; set; }
        public TimeSpan FreeMovementCaptureDuration { get; set; }
        public TimeSpan CountdownTriggerDuration { get; set; }

        /// <inheritdoc />
        public CaptureRoutingModeSetting CaptureRoutingMode { get; set; }
    }
}
