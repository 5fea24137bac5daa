namespace MotionCatalyst.Settings.Capture
{
    /// <summary>
    /// Both CaptureSettings and CaptureSettingsStress implement this. Only CaptureSettings persists
    /// to XML and ties each Show option to its trigger.
    /// </summary>
    public interface ICaptureSettings
    {
        TimeSpan CaptureCoolDown { get; set; }

        /// <summary>
        /// Defines if data capture should be a single or multi capture event.
        /// </summary>
        CaptureModeEnum CaptureMode { get; set; }

        /// <summary>
        /// Forceplate signal needs to be available before timeout.
        /// </summary>
        TimeSpan ForceplateTimeout { get; set; }

        /// <summary>
        /// CaptureSettings and CaptureSettingsStress both set this to 0.5 by default.
        /// </summary>
        double InstantReplayRate { get; set; }

        /// <summary>
        /// This impacts the "jumpiness" when scrubbing the force over time.
        /// </summary>
        int InstantReplayUpdateRateMilliseconds { get; set; }

        /// <summary>
        /// Launch monitor signal needs to be available before timeout.
        /// </summary>
        TimeSpan LaunchMonitorTimeout2 { get; set; }

        /// <summary>
        /// The lookback buffer duration before the capture trigger that must be available
        /// before pressure capture starts.
        /// </summary>
        TimeSpan MinPressurePadBufferLength { get; set; }

        /// <summary>
        /// Enable/disable jump-off trigger for motion capture.
        /// </summary>
        bool UseJumpOffTrigger { get; set; }

        /// <summary>
        /// Show/hide the jump-off trigger option in the UI. When set to true, automatically enables UseJumpOffTrigger.
        /// </summary>
        bool ShowJumpOffTriggerOption { get; set; }

        /// <summary>
        /// Enable/disable force peak trigger for motion capture.
        /// </summary>
        bool UseForcePeakTrigger { get; set; }

        /// <summary>
        /// Show/hide the force peak trigger option in the UI. When set to true, automatically enables UseForcePeakTrigger.
        /// </summary>
        bool ShowForcePeakTriggerOption { get; set; }

        /// <summary>
        /// Enable/disable COP distribution shift trigger for motion capture.
        /// Detects lower body weight shifts using entropy-based Center of Pressure analysis.
        /// </summary>
        bool UseCopDistributionShiftTrigger { get; set; }

        /// <summary>
        /// Show/hide the COP distribution shift trigger option in the UI.
        /// </summary>
        bool ShowCopDistributionShiftOption { get; set; }

        /// <summary>
        /// Maximum wait time for video capture.
        /// </summary>
        TimeSpan VideoCaptureTimeout { get; set; }

        /// <summary>
        /// Maximum allowed time for video encoding to stall while pressure samples continue.
        /// </summary>
        TimeSpan VideoEncodeStallTimeout { get; set; }

        /// <summary>
        /// Controls whether video capture writes a frame-by-frame timestamp CSV sidecar
        /// (e.g. depth_0000.csv) recording the Hub arrival time of each frame.
        /// Default: false
        /// </summary>
        bool WriteVideoFrameTimestamps { get; set; }

        /// <summary>
        /// Both implementations default this to 10 seconds.
        /// </summary>
        TimeSpan FreeMovementCaptureDuration { get; set; }
        TimeSpan CountdownTriggerDuration { get; set; }
        /// <summary>
        /// When left unset, this is Auto.
        /// </summary>
        CaptureRoutingModeSetting CaptureRoutingMode { get; set; }
    }
}
