/*
 * Holds the global pressure-pad and force-plate settings in a form shaped for XML serialization.
 * The pressure-pad class sets its defaults in its constructor. It raises CustomFilterChanged
 * whenever the filter type or noise-filter parameters are assigned, and raises EnabledChanged and
 * then SettingsChanged only when IsEnabled actually changes value. The force-plate class forwards
 * the SettingsChanged of the NI device object created in its constructor and also raises
 * SettingsChanged on an IsEnabled change. Several of its properties are XML-ignored views over
 * integer or string members that carry the serialized form.
 */
using TelnoRen.Utilities.Math;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;

namespace TelnoRen.Model.ProgramSettings.Hardware
{
    public class GlobalPressurePadSettings
    {
        public GlobalPressurePadSettings()
        {
            SampleRate = 100;
            AreaNoiseFilter2D = new AreaNoiseFilter2DParameters();
            FilterType = PressureDataFilterType.AreaNoise2D;
            UseCustomFilterSettings = false;
            UseCalibration = true;
            UseInstalledTransformation = true;
            BrisaVo = new BrisaVoDeviceSettings();
            EnableUsageDiagnostics = false;
            Devices = new List<PressurePadDeviceSettings>();
        }

        public List<PressurePadDeviceSettings> Devices { get; set; }

        public AreaNoiseFilter2DParameters AreaNoiseFilter2D
        {
            get { return _areaNoiseFilter2D; }
            set
            {
                _areaNoiseFilter2D = value;
                // Raised on every assignment, even when the same instance is assigned again,
                // because there is no equality check here.
                RaiseCustomFilterChanged();
            }
        }

        public bool EnableUsageDiagnostics { get; set; }

        public PressureDataFilterType FilterType
        {
            get { return _filterType; }
            set
            {
                _filterType = value;
                RaiseCustomFilterChanged();
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                // The early return keeps repeated assignments of the same value silent, so
                // listeners see only real transitions.
                if (_isEnabled == value)
                {
                    return;
                }
                _isEnabled = value;
                // EnabledChanged receives the new value and fires before the internal
                // SettingsChanged.
                EnabledChanged?.Invoke(value);
                FireChanged();
            }
        }

        public BrisaVoDeviceSettings BrisaVo { get; set; }

        public int SampleRate { get; set; }

        /// <summary>
        /// Flip is stored as FlippedY and Mirror as FlippedX. SettingsHelper passes both to the
        /// constructor of each new per-device entry it creates.
        /// </summary>
        [XmlElement("FlippedY")]
        public bool Flip;
        [XmlElement("FlippedX")]
        public bool Mirror;

        public bool UseCalibration { get; set; }

        public bool UseCustomFilterSettings { get; set; }

        public bool UseInstalledTransformation { get; set; }

        public event Action CustomFilterChanged;
        public event Action<bool> EnabledChanged;

        /// <summary>
        /// Works from the filterType argument rather than the current FilterType. NoFilter yields
        /// null, so callers must handle null, and any other type throws NotImplementedException.
        /// </summary>
        public double[] GetCustomFilterSettings(PressureDataFilterType filterType)
        {
            switch (filterType)
            {
                case PressureDataFilterType.NoFilter:
                    return null;
                case PressureDataFilterType.AreaNoise2D:
                    return AreaNoiseFilter2D.Parameters;
                default:
                    throw new NotImplementedException("filterType: " + filterType);
            }
        }

        /// <summary>
        /// Internal, so only this assembly can subscribe. In this class it is raised only by an
        /// IsEnabled change.
        /// </summary>
        internal event Action SettingsChanged;

        private void FireChanged()
        {
            SettingsChanged?.Invoke();
        }

        private void RaiseCustomFilterChanged()
        {
            CustomFilterChanged?.Invoke();
        }

        /// <summary>
        /// Starts true because the constructor never assigns IsEnabled, so a deserialized object
        /// keeps true unless the data sets it.
        /// </summary>
        private bool _isEnabled = true;
        private AreaNoiseFilter2DParameters _areaNoiseFilter2D;
        private PressureDataFilterType _filterType;
    }

    public class GlobalForcePlateSettings
    {
        public GlobalForcePlateSettings()
        {
            NI9237 = new NIDeviceSettings();
            // Forwards changes reported by the NI device object created here as this object's
            // SettingsChanged.
            NI9237.SettingsChanged += () => SettingsChanged?.Invoke();
            // Goes through the property setter and is stored as an XML duration string, so 20
            // seconds becomes "PT20S".
            RingBufferTime = TimeSpan.FromSeconds(20);
            ConstantDelayToSubtract = TimeSpan.FromMilliseconds(70);
            MaximumZeroSetWeight = 80;
            MaximumAcceptedZeroSetVariation = 1.0;
            MinimumZeroSetSampleCount = 10;
            AutoZeroSetOnEnable = true;
            ZeroLevelForDevices = new List<ForcePlateZeroLevelInfoForSettings>();
        }

        public double MaximumZeroSetWeight { get; set; }
        public double MaximumAcceptedZeroSetVariation { get; set; }
        public int MinimumZeroSetSampleCount { get; set; }
        public bool AutoZeroSetOnEnable { get; set; }

        public NIDeviceSettings NI9237 { get; set; }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled == value)
                {
                    return;
                }
                _isEnabled = value;
                // No separate enabled event exists here; the shared SettingsChanged carries this
                // change.
                SettingsChanged?.Invoke();
            }
        }

        [XmlIgnore]
        public TimeSpan ConstantDelayToSubtract { get; set; }

        [XmlElement("ConstantDelayMillisecondsToSubtract")]
        public int ConstantDelayToSubtractXml
        {
            // Convert.ToInt32 rounds to the nearest integer, with ties going to the even value.
            // The default 70 ms serializes as 70, and sub-millisecond parts are lost on a round
            // trip.
            get { return Convert.ToInt32(ConstantDelayToSubtract.TotalMilliseconds); }
            set { ConstantDelayToSubtract = TimeSpan.FromMilliseconds(value); }
        }

        [XmlIgnore]
        public TimeSpan RingBufferTime
        {
            // Parsed from the string on every read, so a malformed stored value throws
            // FormatException here.
            get { return System.Xml.XmlConvert.ToTimeSpan(XMLRingBufferTime); }
            set { XMLRingBufferTime = System.Xml.XmlConvert.ToString(value); }
        }

        /// <summary>
        /// The actual storage behind RingBufferTime, written as an attribute of xs:duration type.
        /// </summary>
        [XmlAttribute("RingBufferTime", DataType = "duration")]
        public string XMLRingBufferTime { get; set; }

        public bool RotateForceData180Degrees { get; set; }

        [XmlElement("RotateCcw")]
        public string RotateCcwInternal { get; set; }

        [XmlIgnore]
        public int RotateCcw
        {
            get
            {
                // With no stored value, the rotation falls back to RotateForceData180Degrees: true
                // gives 180 and false gives 0. The result is written back, so later reads ignore
                // that flag.
                if (RotateCcwInternal == null)
                {
                    RotateCcwInternal = (RotateForceData180Degrees ? 180 : 0).ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                // Uses the invariant culture, matching the setter; a non-numeric stored string
                // throws FormatException.
                return int.Parse(RotateCcwInternal, System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                // For example, -90 % 360 is -90, and adding 360 gives 270; 450 % 360 gives 90.
                value = value % 360; // [-359..359] interval
                if (value < 0)
                {
                    value = value + 360; // [0..359] interval
                }
                RotateCcwInternal = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Each entry is written as a repeated ZeroLevelInfo element directly inside the parent,
        /// with no wrapping list element.
        /// </summary>
        [XmlElement(ElementName = "ZeroLevelInfo")]
        public List<ForcePlateZeroLevelInfoForSettings> ZeroLevelForDevices { get; set; }

        public event Action SettingsChanged;

        private bool _isEnabled = true;
    }
}
