/*
 * Holds per-pad acquisition, filtering, calibration and orientation options, serialised to XML
 * under the type name GlobalPressurePadSettings, with Flip and Mirror stored as FlippedY and
 * FlippedX. Assigning AreaNoiseFilter2D or FilterType raises CustomFilterChanged every time.
 * IsEnabled raises EnabledChanged with the new value and then the internal SettingsChanged, but
 * only on a real change. The pad is tied to its device by the string Id, which the identifier
 * constructor, Equals and the implicit conversion all translate to and from a
 * PressurePadIdentifier.
 */
using System;
using System.Xml;
using MelraLin.Collect.Core.PressurePad;
using TelnoRen.Utilities.Math;
using System.Xml.Serialization;

namespace TelnoRen.Model.ProgramSettings.Hardware
{
    [XmlType("GlobalPressurePadSettings")]
    public class PressurePadDeviceSettings : IEquatable<PressurePadIdentifier>
    {
        public event System.Action CustomFilterChanged;
        public event Action<bool> EnabledChanged;

        internal event System.Action SettingsChanged;

        [XmlElement("FlippedY")]
        public bool Flip;
        [XmlElement("FlippedX")]
        public bool Mirror;
        private AreaNoiseFilter2DParameters _areaNoiseFilter2D;
        private PressureDataFilterType _filterType;
        /// <summary>
        /// Pads start enabled, and this field initialiser sets the value without raising events.
        /// </summary>
        private bool _isEnabled = true;

        public PressurePadDeviceSettings()
        {
            SampleRate = 100;
            AreaNoiseFilter2D = new AreaNoiseFilter2DParameters();
            FilterType = PressureDataFilterType.AreaNoiseFilter2D;
            UseCustomFilterSettings = false;
            UseCalibration = true;
            UseInstalledTransformation = true;
            BrisaVo = new BrisaVoDeviceSettings();
            EnableUsageDiagnostics = false;
            RingBufferTime = TimeSpan.FromSeconds(20);
            RotateCcw = 0;
        }

        /// <summary>
        /// Runs the parameterless constructor first, so the defaults are in place before Id is set.
        /// </summary>
        public PressurePadDeviceSettings(PressurePadIdentifier id) : this()
        {
            Id = id.ToStringId();
        }

        public AreaNoiseFilter2DParameters AreaNoiseFilter2D
        {
            get => _areaNoiseFilter2D;
            set
            {
                _areaNoiseFilter2D = value;
                RaiseCustomFilterChanged();
            }
        }
        public bool EnableUsageDiagnostics { get; set; }
        public PressureDataFilterType FilterType
        {
            get => _filterType;
            set
            {
                _filterType = value;
                RaiseCustomFilterChanged();
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value)
                {
                    return;
                }

                _isEnabled = value;
                EnabledChanged?.Invoke(value);
                FireChanged();
            }
        }
        public BrisaVoDeviceSettings BrisaVo { get; set; }
        public int SampleRate { get; set; }
        public bool UseCalibration { get; set; }
        public bool UseCustomFilterSettings { get; set; }
        public bool UseInstalledTransformation { get; set; }

        /// <summary>
        /// Not serialised itself: it reads and writes the XML duration string in XMLRingBufferTime,
        /// so the 20-second default is stored as PT20S.
        /// </summary>
        [XmlIgnore]
        public TimeSpan RingBufferTime
        {
            get => XmlConvert.ToTimeSpan(XMLRingBufferTime);
            set => XMLRingBufferTime = XmlConvert.ToString(value);
        }

        /// <summary>
        /// None yields null rather than an empty array. Any filter type other than None and
        /// AreaNoiseFilter2D throws NotImplementedException.
        /// </summary>
        public double[] GetCustomFilterSettings(PressureDataFilterType filterType)
        {
            switch (filterType)
            {
                case PressureDataFilterType.None:
                    return null;
                case PressureDataFilterType.AreaNoiseFilter2D:
                    return AreaNoiseFilter2D.Parameters;
                default:
                    throw new NotImplementedException("filterType: " + filterType);
            }
        }

        [XmlAttribute("RingBufferTime", DataType = "duration")]
        public string XMLRingBufferTime { get; set; }

        public string Id { get; set; }
        public int RotateCcw { get; set; }

        private void FireChanged()
        {
            SettingsChanged?.Invoke();
        }

        private void RaiseCustomFilterChanged()
        {
            CustomFilterChanged?.Invoke();
        }

        /// <summary>
        /// A null identifier gives null from the ?. chain, and the == true comparison turns that
        /// into false.
        /// </summary>
        public bool Equals(PressurePadIdentifier other)
        {
            return other?.ToStringId().Equals(Id) == true;
        }

        /// <summary>
        /// Builds a new identifier from the Id string on each conversion.
        /// </summary>
        public static implicit operator PressurePadIdentifier(PressurePadDeviceSettings ppSettings)
        {
            return PressurePadIdentifier.FromStringId(ppSettings.Id);
        }
    }
}
