using MelraLin.Collect.Core.ForcePlate;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

namespace TelnoRen.Model.ProgramSettings.Hardware {
    /// <summary>
    /// The XML type name is fixed as GlobalForcePlateSettings, so renaming the class does not
    /// change saved files.
    /// </summary>
    [XmlType("GlobalForcePlateSettings")]
    public class ForcePlateDeviceSettings : System.IEquatable<ForcePlateIdentifier> {
        public event Action SettingsChanged;

        public ForcePlateDeviceSettings() {
            // The NI9237 setter forwards NI9237 changes through this object's SettingsChanged
            // event.
            NI9237 = new NIDeviceSettings();
            // Defaults are a 20 s ring buffer and 70 ms subtracted. Zero-set accepts weight up to
            // 80, variation up to 1 and at least 10 samples.
            RingBufferTime = TimeSpan.FromSeconds(20);
            ConstantDelayToSubtract = TimeSpan.FromMilliseconds(70);
            MaximumZeroSetWeight = 80;
            MaximumAcceptedZeroSetVariation = 1;
            MinimumZeroSetSampleCount = 10;
            AutoZeroSetOnEnable = true;
            ZeroLevelForDevices = new List<ForcePlateZeroLevelInfoForSettings>();
        }

        /// <summary>
        /// Id holds the ToStringId text, and converting back to ForcePlateIdentifier uses
        /// FromStringId.
        /// </summary>
        public ForcePlateDeviceSettings(ForcePlateIdentifier id) : this() {
            Id = id.ToStringId();
        }


        /// <summary> Maximum weight that can be zeroed. </summary>
        /// <value> The maximum zero set weight. </value>
        public double MaximumZeroSetWeight { get; set; }

        /// <summary> The maximum accepted zero set variation. </summary>
        /// <value> The maximum accepted zero set variation. </value>
        public double MaximumAcceptedZeroSetVariation { get; set; }

        /// <summary> Number of minimum zero set samples. </summary>
        /// <value> The minimum zero set samples. </value>
        public int MinimumZeroSetSampleCount { get; set; }

        /// <summary> True to zero set on enable. </summary>
        /// <value> The zero set on enable. </value>
        public bool AutoZeroSetOnEnable { get; set; }

        /// <summary> Gets or sets the NI 9237 settings. </summary>
        /// <value> The NI 9237 settings. </value>
        public NIDeviceSettings NI9237 {
            get => _ni9237; set {
                if (_ni9237 != null) { _ni9237.SettingsChanged -= OnNI9237SettingsChanged; }
                _ni9237 = value;
                if (_ni9237 != null) { _ni9237.SettingsChanged += OnNI9237SettingsChanged; }
            }
        }
        private NIDeviceSettings _ni9237;

        private void OnNI9237SettingsChanged() => SettingsChanged?.Invoke();

        /// <summary> True if this force plate is enabled. </summary>
        /// <value> The is enabled. </value>
        public bool IsEnabled {
            get => _isEnabled; set {
                // Raises SettingsChanged only on a real change. The default true is set on the
                // field, so construction raises nothing.
                if (_isEnabled == value) { return; }
                _isEnabled = value;
                SettingsChanged?.Invoke();
            }
        }
        private bool _isEnabled = true;

        [XmlIgnore]
        public TimeSpan ConstantDelayToSubtract { get; set; }

        /// <summary>
        /// Saved as whole milliseconds, rounded by Convert.ToInt32. For example, 70.6 ms is saved
        /// as 71.
        /// </summary>
        [XmlElement("ConstantDelayMillisecondsToSubtract")]
        public int ConstantDelayToSubtractXml {
            get => Convert.ToInt32(this.ConstantDelayToSubtract.TotalMilliseconds);
            set => this.ConstantDelayToSubtract = TimeSpan.FromMilliseconds(value);
        }

        /// <summary> Gets or sets the ring buffer time. </summary>
        /// <value> The ring buffer time. </value>
        [XmlIgnore]
        public System.TimeSpan RingBufferTime {
            // The string is an XML duration; for example, 20 s is "PT20S". Reading throws if
            // XMLRingBufferTime is null or not a valid duration.
            get => XmlConvert.ToTimeSpan(XMLRingBufferTime);
            set => XMLRingBufferTime = XmlConvert.ToString(value);
        }

        /// <summary> Gets or sets the XML ring buffer time. </summary>
        /// <value> The XML ring buffer time. </value>
        [XmlAttribute("RingBufferTime", DataType = "duration")]
        public string XMLRingBufferTime { get; set; }

        public bool RotateForceData180Degrees { get; set; }

        [XmlElement("RotateCcw")]
        public string RotateCcwInternal { get; set; }

        [XmlIgnore]
        public int RotateCcw {
            get {
                // When no RotateCcw value is stored, RotateForceData180Degrees decides it (180 or
                // 0), and the result is kept. A stored value that is not an integer makes
                // int.Parse throw.
                RotateCcwInternal ??= (RotateForceData180Degrees ? 180 : 0).ToString(CultureInfo.InvariantCulture);
                return int.Parse(RotateCcwInternal, CultureInfo.InvariantCulture);
            }
            set {
                // Normalizes to 0..359. C# % keeps the sign, so 450 becomes 90 and -90 becomes
                // 270.
                value %= 360;
                if (value < 0) { value += 360; }
                RotateCcwInternal = value.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Each entry is written as its own ZeroLevelInfo element directly inside this element,
        /// with no wrapping list element.
        /// </summary>
        [XmlElement(ElementName = "ZeroLevelInfo")]
        public List<ForcePlateZeroLevelInfoForSettings> ZeroLevelForDevices { get; set; }

        /// <summary> The id. </summary>
        public string Id { get; set; }

        /// <summary> Implicit conversion. </summary>
        /// <param name="fpSettings"> The fp settings. </param>
        public static implicit operator ForcePlateIdentifier(ForcePlateDeviceSettings fpSettings) {
            return ForcePlateIdentifier.FromStringId(fpSettings.Id);
        }


        public bool Equals(ForcePlateIdentifier other) {
            if (other is null) { return false; }
            // Compares by string id. A null Id is never equal.
            return other.ToStringId().Equals(Id);
        }
    }
}
