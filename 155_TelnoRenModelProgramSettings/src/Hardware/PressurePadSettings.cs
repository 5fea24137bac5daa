/*
 * Holds configuration for a pressure pad and a force plate, each with defaults set in its
 * constructor. In both classes IsEnabled fires its enabled event and then SettingsChanged, but
 * only when the value really changes. The force plate also raises SettingsChanged on a new sample
 * rate and relays changes from the NI9237 settings it creates. Pressure pad filter edits are
 * announced through CustomFilterChanged, and GetCustomFilterSettings returns the parameters for a
 * chosen filter type. The force plate's TimeSpan values reach XML through string duration
 * attributes.
 */
using System;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Utilities.Math;

namespace TelnoRen.Model.ProgramSettings.Hardware
{
    public class PressurePadSettings
    {
        /// <summary>
        /// Plain public fields, so flipping either axis raises no event.
        /// </summary>
        public bool FlippedX;
        public bool FlippedY;

        public PressurePadSettings()
        {
            // _isEnabled already starts false, so this is a no-op. The filter setters below run
            // before any handler is attached, so their events reach no one.
            IsEnabled = false;
            SampleRate = 100;
            AreaNoiseFilter2D = new AreaNoiseFilter2DParameters();
            FilterType = PressureDataFilterType.AreaNoiseFilter2D;
            UseCustomFilterSettings = false;
            UseCalibration = true;
            UseInstalledTransformation = true;
            BrisaVo = new BrisaVoDeviceSettings();
        }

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

                if (EnabledChanged != null)
                {
                    EnabledChanged(value);
                }

                FireChanged();
            }
        }

        public bool UseCustomFilterSettings { get; set; }

        public AreaNoiseFilter2DParameters AreaNoiseFilter2D 
        {
            get { return _areaNoiseFilter2D; } 
            set 
            {
                // There is no equality check, so every assignment, even of the same instance,
                // raises CustomFilterChanged; SettingsChanged is not raised.
                _areaNoiseFilter2D = value;
                RaiseCustomFilterChanged();
            }
        }

        private void RaiseCustomFilterChanged()
        {
            if (CustomFilterChanged != null)
            {
                CustomFilterChanged();
            }
        }

        public PressureDataFilterType FilterType 
        {
            get { return _filterType; } 
            set 
            { 
                // Also raises CustomFilterChanged on every assignment. GetCustomFilterSettings
                // takes its filter type as an argument and does not read this property.
                _filterType = value;
                RaiseCustomFilterChanged();
            }
        }

        /// <summary>
        /// SampleRate, BrisaVo and the two Use flags are plain auto-properties and raise no events
        /// when changed.
        /// </summary>
        public int SampleRate { get; set; }

        public BrisaVoDeviceSettings BrisaVo { get; set; } 
        public bool UseCalibration { get; set; }
        public bool UseInstalledTransformation { get; set; }

        /// <summary>
        /// Internal, so only code in this assembly can observe it; the public EnabledChanged
        /// carries the new value.
        /// </summary>
        internal event Action SettingsChanged;
        public event Action<bool> EnabledChanged;
        public event Action CustomFilterChanged;

        private bool _isEnabled;
        private AreaNoiseFilter2DParameters _areaNoiseFilter2D;
        private PressureDataFilterType _filterType;

        private void FireChanged()
        {
            if( SettingsChanged != null )
            {
                SettingsChanged();
            }
        }

        /// <summary>
        /// None gives null, and AreaNoiseFilter2D gives the Parameters of the current object,
        /// throwing NullReferenceException if that property is null. Any other value throws
        /// NotImplementedException.
        /// </summary>
        public double[] GetCustomFilterSettings(PressureDataFilterType filterType)
        {
            switch(filterType)
            {
                case PressureDataFilterType.None:
                    return null;

                case PressureDataFilterType.AreaNoiseFilter2D:
                    return AreaNoiseFilter2D.Parameters;

                default:
                    throw new NotImplementedException("filterType: " + filterType);
            }
        }
    }

    public class ForcePlateSettings
    {
        public ForcePlateSettings()
        {
            NI9237 = new NIDeviceSettings();
            // Forwards NI9237 changes to whichever SettingsChanged handlers are attached at the
            // time.
            NI9237.SettingsChanged += () =>
            {
                if (SettingsChanged != null)
                {
                    SettingsChanged();
                }
            };
            
            // These run before anyone can subscribe, so SampleRate moving from 0 to 100 raises
            // nothing, and IsEnabled = false is a no-op.
            RingBufferTime = TimeSpan.FromSeconds(20);
            SampleRate = 100;
            SyncDelay = TimeSpan.FromMilliseconds(40);
            
            IsEnabled = false;

            MaximumZeroSetWeight = 80.0;
            MaximumAcceptedZeroSetVariation = 1.0;
            MinimumZeroSetSampleCount = 10;
        }

        public double MaximumZeroSetWeight { get; set; }
        public double MaximumAcceptedZeroSetVariation { get; set; }
        public int MinimumZeroSetSampleCount { get; set; }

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

                if (Enabled != null)
                {
                    Enabled(value);
                }

                if (SettingsChanged != null)
                {
                    SettingsChanged();
                }
			} 
		}

        /// <summary>
        /// XmlSerializer does not write a TimeSpan's value, so this property is skipped and
        /// XMLSyncDelay carries it.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public TimeSpan SyncDelay 
        { 
            get {  return _syncDelay; } 
            set
            {
                _syncDelay = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute("SyncDelay", DataType = "duration")]
        public string XMLSyncDelay 
        { 
			// Written as an ISO 8601 duration attribute, so the 40 ms default becomes "PT0.04S". A
			// malformed string on read makes XmlConvert.ToTimeSpan throw FormatException.
			get { return System.Xml.XmlConvert.ToString(_syncDelay); } 
			set { _syncDelay = System.Xml.XmlConvert.ToTimeSpan(value); } 
		}

        public int SampleRate 
        {
            get { return _sampleRate; } 
            set
            {
                if (_sampleRate == value)
                {
                    return;
                }

                _sampleRate = value;

                if (SettingsChanged != null)
                {
                    SettingsChanged();
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public TimeSpan RingBufferTime
        { 
			get { return _ringBufferTime; } 
			set
			{
                _ringBufferTime = value;
			}
        }

        [System.Xml.Serialization.XmlAttribute("RingBufferTime", DataType = "duration")]
        public string XMLRingBufferTime 
        {
			// Same duration format as XMLSyncDelay; the 20 s default is written as "PT20S".
			get { return System.Xml.XmlConvert.ToString(_ringBufferTime); }
			set { _ringBufferTime = System.Xml.XmlConvert.ToTimeSpan(value); } 
		}
        
		private TimeSpan _ringBufferTime;
        private bool _isEnabled;
        private TimeSpan _syncDelay;
        private int _sampleRate;

        public event Action SettingsChanged;

        public event Action<bool> Enabled;
	}
}
