/*
 * Holds the capture timing, buffer and instant replay options, which are persisted through the
 * SettingsFile base and the XmlSerializer attributes on its members. Each TimeSpan is marked
 * XmlIgnore and paired with a string proxy that XmlConvert turns into, and back from, an XML
 * duration, so the 3 second default is stored as PT3S. Only the two jump-off flags raise
 * SettingsChanged, and only when their value really changes. CaptureSettingsStress implements the
 * same interface with much shorter trigger windows and no cooldown, but it has no change event, no
 * coupling between the flags and no XML proxies.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace TelnoRen.Model.ProgramSettings.Capture
{
    public class CaptureSettings : SettingsFile<CaptureSettings>, ICaptureSettings
    {
        private bool _showJumpOffTriggerOption;
        private bool _useJumpOffTrigger;

        public event Action SettingsChanged;

        /// <summary>
        /// On load, XmlSerializer runs this constructor first and then assigns only what the stored
        /// XML holds, so any attribute or element missing from a file keeps the default set here.
        /// </summary>
        public CaptureSettings()
        {
            DurationBeforeTrigger = TimeSpan.FromSeconds(3);
            DurationAfterTrigger = TimeSpan.FromSeconds(2);
            CaptureCoolDown = TimeSpan.FromSeconds(5);
            VideoCaptureTimeout = TimeSpan.FromSeconds(60);
            ForceplateTimeout = TimeSpan.FromSeconds(10);
            LaunchMonitorTimeout2 = TimeSpan.FromSeconds(25);
            VideoBufferLength2 = TimeSpan.FromSeconds(8);
            MinPressurePadBufferLength = TimeSpan.FromSeconds(1);
            InstantReplayRate = 0.5;
            InstantReplayUpdateRateMilliseconds = 50;
            CaptureMode = CaptureModeEnum.MultiCaptureWithReplay;
            // The field already starts false, so this assignment changes nothing and raises no
            // event.
            UseJumpOffTrigger = false;
        }

        [XmlIgnore]
        public TimeSpan DurationBeforeTrigger { get; set; }

        /// <summary>
        /// The XML name differs from the property name, and values are read back only by the XML
        /// name, so changing it leaves the value in existing files unread and the default in place.
        /// </summary>
        [XmlAttribute("TakeDurationBeforeImpact", DataType = "duration")]
        public string XMLTakeDurationBeforeImpact
        {
            get => XmlConvert.ToString(DurationBeforeTrigger);
            // XmlConvert.ToTimeSpan throws FormatException on a malformed duration string, so the
            // whole deserialize call fails.
            set => DurationBeforeTrigger = XmlConvert.ToTimeSpan(value);
        }

        [XmlIgnore]
        public TimeSpan DurationAfterTrigger { get; set; }

        [XmlAttribute("TakeDurationAfterImpact", DataType = "duration")]
        public string XMLTakeDurationAfterImpact
        {
            get => XmlConvert.ToString(DurationAfterTrigger);
            set => DurationAfterTrigger = XmlConvert.ToTimeSpan(value);
        }

        [XmlIgnore]
        public TimeSpan CaptureCoolDown { get; set; }

        [XmlAttribute("CaptureCoolDown", DataType = "duration")]
        public string XMLCaptureCoolDown
        {
            get => XmlConvert.ToString(CaptureCoolDown);
            set => CaptureCoolDown = XmlConvert.ToTimeSpan(value);
        }

        [XmlIgnore]
        public TimeSpan VideoCaptureTimeout { get; set; }

        /// <summary>
        /// With no XmlIgnore or attribute, this is written as a child element under its own name,
        /// and it starts false because the constructor never sets it.
        /// </summary>
        public bool WriteVideoFrameTimestamps { get; set; }

        [XmlAttribute("VideoCaptureTimeout", DataType = "duration")]
        public string XMLVideoCaptureTimeout
        {
            get => XmlConvert.ToString(VideoCaptureTimeout);
            set => VideoCaptureTimeout = XmlConvert.ToTimeSpan(value);
        }

        [XmlIgnore]
        public TimeSpan LaunchMonitorTimeout2 { get; set; }

        /// <summary>
        /// The proxy's name differs, but the stored XML attribute is LaunchMonitorTimeout2.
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

        [XmlIgnore]
        public TimeSpan VideoBufferLength2 { get; set; }

        [XmlAttribute("VideoBufferLength2", DataType = "duration")]
        public string XMLVideoBufferLength
        {
            get => XmlConvert.ToString(VideoBufferLength2);
            set => VideoBufferLength2 = XmlConvert.ToTimeSpan(value);
        }

        [XmlIgnore]
        public TimeSpan MinPressurePadBufferLength { get; set; }

        /// <summary>
        /// Unlike the other durations, this one is stored as a child element, not an attribute.
        /// </summary>
        [XmlElement("MinPressurePadBufferLength", DataType = "duration")]
        public string XMLMinPressurePadBufferLength
        {
            get => XmlConvert.ToString(MinPressurePadBufferLength);
            set => MinPressurePadBufferLength = XmlConvert.ToTimeSpan(value);
        }

        public int InstantReplayUpdateRateMilliseconds { get; set; }

        public double InstantReplayRate { get; set; }

        /// <summary>
        /// Stored by member name, so renaming a CaptureModeEnum member makes files holding the old
        /// name fail to load.
        /// </summary>
        public CaptureModeEnum CaptureMode { get; set; }

        public bool UseJumpOffTrigger
        {
            get => _useJumpOffTrigger;
            set
            {
                // The value is compared first, so assigning the current value raises no event.
                if (_useJumpOffTrigger != value)
                {
                    _useJumpOffTrigger = value;
                    FireChanged();
                }
            }
        }

        public bool ShowJumpOffTriggerOption
        {
            get => _showJumpOffTriggerOption;
            set
            {
                if (_showJumpOffTriggerOption != value)
                {
                    _showJumpOffTriggerOption = value;
                    // Hiding the option forces UseJumpOffTrigger off. If it was true, its setter
                    // raises SettingsChanged and the line below raises it again, so one change can
                    // fire two events. Showing the option again does not restore the old value,
                    // and assigning false while it is already false never clears a true
                    // UseJumpOffTrigger.
                    if (!value)
                    {
                        UseJumpOffTrigger = false;
                    }

                    FireChanged();
                }
            }
        }

        private void FireChanged()
        {
            // The null-conditional call does nothing when there are no subscribers, and handlers
            // run synchronously inside the setter that changed the value.
            SettingsChanged?.Invoke();
        }
    }

    public class CaptureSettingsStress : ICaptureSettings
    {

        public CaptureSettingsStress()
        {
            DurationBeforeTrigger = TimeSpan.FromMilliseconds(150);
            DurationAfterTrigger = TimeSpan.FromMilliseconds(50);
            // Zero cooldown, and the window around the trigger totals 200 ms (150 before plus 50
            // after), against 5 s (3 plus 2) in CaptureSettings.
            CaptureCoolDown = TimeSpan.FromMilliseconds(0);
            VideoCaptureTimeout = TimeSpan.FromSeconds(60);
            ForceplateTimeout = TimeSpan.FromSeconds(10);
            LaunchMonitorTimeout2 = TimeSpan.FromSeconds(25);
            VideoBufferLength2 = TimeSpan.FromSeconds(8);
            MinPressurePadBufferLength = TimeSpan.FromSeconds(1);
            InstantReplayRate = 0.5;
            InstantReplayUpdateRateMilliseconds = 50;
            CaptureMode = CaptureModeEnum.MultiCaptureWithReplay;
            UseJumpOffTrigger = false;
            ShowJumpOffTriggerOption = false;
        }

        public TimeSpan DurationBeforeTrigger { get; set; }
        public TimeSpan DurationAfterTrigger { get; set; }
        public TimeSpan CaptureCoolDown { get; set; }
        public TimeSpan VideoCaptureTimeout { get; set; }
        public TimeSpan LaunchMonitorTimeout2 { get; set; }
        public TimeSpan ForceplateTimeout { get; set; }
        /// <summary>
        /// This is a plain auto-property, so setting it false here leaves UseJumpOffTrigger
        /// unchanged.
        /// </summary>
        public bool ShowJumpOffTriggerOption { get; set; }
        public TimeSpan VideoBufferLength2 { get; set; }
        public TimeSpan MinPressurePadBufferLength { get; set; }
        public int InstantReplayUpdateRateMilliseconds { get; set; }
        public double InstantReplayRate { get; set; }
        public CaptureModeEnum CaptureMode { get; set; }
        public bool UseJumpOffTrigger { get; set; }
        public bool WriteVideoFrameTimestamps { get; set; }
    }
}
