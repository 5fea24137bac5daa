/*
 * Holds the capture options kept in a settings file, with their defaults set in the constructor.
 * Each TimeSpan is hidden from XML and exposed through a paired string property that converts it
 * with XmlConvert to and from an ISO 8601 duration, so the file holds text such as PT5S rather
 * than ticks. The two Show option setters for jump-off and force peak also switch their matching
 * Use trigger flag on, which ties those pairs together whenever either is assigned.
 */
using System.Xml;
using System.Xml.Serialization;
using MelraLin.Utils.Types.Extensions;


namespace MotionCatalyst.Settings.Capture
{
    public sealed class CaptureSettings : SettingsFile<CaptureSettings>, ICaptureSettings
    {
        /// <summary>
        /// When XmlSerializer reads a file it builds the object with this constructor first and
        /// then overwrites only what the file contains, so any value missing from the file keeps
        /// the default set here; CaptureRoutingMode, WriteVideoFrameTimestamps and the three Show
        /// flags are not assigned and start as Auto and false.
        /// </summary>
        public CaptureSettings()
        {
            CaptureCoolDown = TimeSpan.FromSeconds(5);
            VideoCaptureTimeout = TimeSpan.FromSeconds(60);
            // Reads the shared static default, so this constructor and the field at the end of the
            // class agree on 60 seconds.
            VideoEncodeStallTimeout = DefaultVideoEncodeStallTimeout;
            ForceplateTimeout = TimeSpan.FromSeconds(10);
            LaunchMonitorTimeout2 = TimeSpan.FromSeconds(25);
            MinPressurePadBufferLength = TimeSpan.FromSeconds(1);
            InstantReplayRate = 0.5;
            InstantReplayUpdateRateMilliseconds = 50;
            CaptureMode = CaptureModeEnum.MultiCaptureWithReplay;
            UseJumpOffTrigger = true;
            UseForcePeakTrigger = true;
            UseCopDistributionShiftTrigger = true;
            CountdownTriggerDuration = 10.s();
            FreeMovementCaptureDuration = TimeSpan.FromSeconds(10);
        }

        /// <summary>
        /// The XML name is the TimeSpan property's name, not this wrapper's; the string in the
        /// attribute is what existing files depend on, so renaming it stops them from loading this
        /// value.
        /// </summary>
        [XmlAttribute("CountdownTriggerDuration", DataType = "duration")]
        public string CountdownTriggerTime
        {
            get => XmlConvert.ToString(CountdownTriggerDuration);
            set => CountdownTriggerDuration = XmlConvert.ToTimeSpan(value);
        }

        [XmlIgnore]
        public TimeSpan CountdownTriggerDuration { get; set; }

        /// <inheritdoc />
        public CaptureRoutingModeSetting CaptureRoutingMode { get; set; }

        /// <inheritdoc />
        [XmlIgnore]
        public TimeSpan CaptureCoolDown { get; set; }

        /// <summary>
        /// Round trip example: the 5 second default is written as PT5S and read back to the same
        /// TimeSpan; a value that is not a valid duration makes ToTimeSpan throw a FormatException
        /// during the read.
        /// </summary>
        [XmlAttribute("CaptureCoolDown", DataType = "duration")]
        public string XMLCaptureCoolDown
        {
            get => XmlConvert.ToString(CaptureCoolDown);
            set => CaptureCoolDown = XmlConvert.ToTimeSpan(value);
        }

        [XmlIgnore]
        public TimeSpan VideoCaptureTimeout { get; set; }

        public bool WriteVideoFrameTimestamps { get; set; }

        [XmlAttribute("VideoCaptureTimeout", DataType = "duration")]
        public string XMLVideoCaptureTimeout
        {
            get => XmlConvert.ToString(VideoCaptureTimeout);
            set => VideoCaptureTimeout = XmlConvert.ToTimeSpan(value);
        }

        /// <summary>
        /// Maximum time to wait for video encoding to stall before declaring it stuck and failing.
        /// </summary>
        [XmlIgnore]
        public TimeSpan VideoEncodeStallTimeout { get; set; }

        [XmlAttribute("VideoEncodeStallTimeout", DataType = "duration")]
        public string XMLVideoEncodeStallTimeout
        {
            get => XmlConvert.ToString(VideoEncodeStallTimeout);
            set => VideoEncodeStallTimeout = XmlConvert.ToTimeSpan(value);
        }

        [XmlIgnore]
        public TimeSpan LaunchMonitorTimeout2 { get; set; }

        /// <summary>
        /// The wrapper drops the 2 suffix, but the attribute keeps it, matching
        /// LaunchMonitorTimeout2.
        /// </summary>
        [XmlAttribute("LaunchMonitorTimeout2", DataType = "duration")]
        public string XMLLaunchMonitorTimeout
        {
            get => XmlConvert.ToString(LaunchMonitorTimeout2);
            set => LaunchMonitorTimeout2 = XmlConvert.ToTimeSpan(value);
        }

        [XmlIgnore]
        public TimeSpan ForceplateTimeout { get; set; }

        [XmlAttribute("ForceplateTimeout", DataType = "duration")]
        public string XMLForceplateTimeout
        {
            get => XmlConvert.ToString(ForceplateTimeout);
            set => ForceplateTimeout = XmlConvert.ToTimeSpan(value);
        }

        /// <summary>
        /// The "lookback buffer" duration before the capture trigger that must be available
        /// before pressure capture starts.
        /// </summary>
        [XmlIgnore]
        public TimeSpan MinPressurePadBufferLength { get; set; }

        /// <summary>
        /// Unlike the timeouts above, this value and FreeMovementCaptureDuration are written as
        /// child elements, not attributes.
        /// </summary>
        [XmlElement("MinPressurePadBufferLength", DataType = "duration")]
        public string XMLMinPressurePadBufferLength
        {
            get => XmlConvert.ToString(MinPressurePadBufferLength);
            set => MinPressurePadBufferLength = XmlConvert.ToTimeSpan(value);
        }

        [XmlIgnore]
        public TimeSpan FreeMovementCaptureDuration { get; set; }

        [XmlElement("FreeMovementCaptureDuration", DataType = "duration")]
        public string XMLFreeMovementCaptureDuration
        {
            get => XmlConvert.ToString(FreeMovementCaptureDuration);
            set => FreeMovementCaptureDuration = XmlConvert.ToTimeSpan(value);
        }

        public int InstantReplayUpdateRateMilliseconds { get; set; }
        public double InstantReplayRate { get; set; }

        public CaptureModeEnum CaptureMode { get; set; }

        public bool UseJumpOffTrigger { get; set; }

        public bool ShowJumpOffTriggerOption
        {
            get => _showJumpOffTriggerOption;
            // Turning the option on also turns UseJumpOffTrigger on; turning it off leaves
            // UseJumpOffTrigger unchanged. When both come from a file, whichever setter runs last
            // decides UseJumpOffTrigger, so a later false overrides the forced true.
            set
            {
                _showJumpOffTriggerOption = value;
                if (value)
                {
                    UseJumpOffTrigger = true;
                }
            }
        }
        private bool _showJumpOffTriggerOption;


        public bool UseForcePeakTrigger { get; set; }

        public bool ShowForcePeakTriggerOption
        {
            get => _showForcePeakTriggerOption;
            // Same coupling as ShowJumpOffTriggerOption, applied to UseForcePeakTrigger.
            set
            {
                _showForcePeakTriggerOption = value;
                if (value)
                {
                    UseForcePeakTrigger = true;
                }
            }
        }
        private bool _showForcePeakTriggerOption;

        /// <summary>
        /// Center-of-pressure based trigger - detects weight/pressure shifts using entropy.
        /// </summary>
        public bool UseCopDistributionShiftTrigger { get; set; }
        
        /// <summary>
        /// Show/hide the COP distribution shift trigger option in the UI.
        /// </summary>
        public bool ShowCopDistributionShiftOption { get; set; }

        /// <summary>
        /// Static readonly, so it is initialized before any instance constructor runs and reads it.
        /// </summary>
        public static readonly TimeSpan DefaultVideoEncodeStallTimeout = TimeSpan.FromSeconds(60);
    }
}
