using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using MelraLin.Collect.Core.ForcePlate;

namespace MotionCatalyst.Settings.Hardware;

/// <summary>
/// XML serialized configuration for the new or revised force plates (depending on the role of the configuration).
/// </summary>
[XmlType("GlobalForcePlateSettings")]
public sealed class ForcePlateDeviceSettings : IEquatable<ForcePlateIdentifier>
{
    private bool _isEnabled = true;
    private NIDeviceSettings _ni9237;

    /// <summary>
    /// Fires when settings are changed for serialization purposes.
    /// </summary>
    public event Action? SettingsChanged;

    /// <summary>
    /// Initializes all of the XML sub-structures for easier overall config-file accessibility in case they aren't already initialized.
    /// </summary>
    public ForcePlateDeviceSettings()
    {
        // The NI9237 setter forwards NI9237 changes through this object's SettingsChanged event.
        NI9237 = new NIDeviceSettings();

        // Defaults below apply to new plates and to any value missing from the XML file.
        ConstantDelayToSubtract = TimeSpan.FromMilliseconds(70);
        MaximumZeroSetWeight = 80.0;
        MaximumAcceptedZeroSetVariation = 1.0;
        MinimumZeroSetSampleCount = 10;
        AutoZeroSetOnEnable = true;
        ZeroLevelForDevices = new List<ForcePlateZeroLevelInfoForSettings>();
    }

    /// <summary>
    /// Initializes the configuration with the specified instance for the specified <see cref="ForcePlateIdentifier"/>.
    /// </summary>
    /// <param name="id">The <see cref="ForcePlateIdentifier"/> of the rig in use.</param>
    public ForcePlateDeviceSettings(ForcePlateIdentifier id) : this()
    {
        Id = id.ToStringId();
    }

    /// <summary>
    /// Doesn't allow Zero Set if the total weight is greater than this number.
    /// Only gets checked if <see cref="AutoZeroSetOnEnable"/> is true.
    /// </summary>
    public double MaximumZeroSetWeight { get; set; }

    /// <summary>
    /// Variation of total sum across all measures.
    /// Only gets checked if <see cref="AutoZeroSetOnEnable"/> is true.
    /// </summary>
    public double MaximumAcceptedZeroSetVariation { get; set; }

    /// <summary>
    /// Minimum number of measures that need to be available before allowing Zero Setting.
    /// Only gets checked if <see cref="AutoZeroSetOnEnable"/> is true.
    /// </summary>
    public int MinimumZeroSetSampleCount { get; set; }

    /// <summary>
    /// Automatically issue Zero Set when enabling device.
    /// </summary>
    public bool AutoZeroSetOnEnable { get; set; }

    /// <summary>
    /// Defines an instance of the <see cref="NIDeviceSettings"/>.
    /// </summary>
    public NIDeviceSettings NI9237
    {
        get => _ni9237;
        set
        {
            // Loading a file assigns a new instance, so the forwarding moves with the property
            // and reaches subscribers that attach later.
            if (_ni9237 != null)
            {
                _ni9237.SettingsChanged -= OnNI9237SettingsChanged;
            }

            _ni9237 = value;
            if (_ni9237 != null)
            {
                _ni9237.SettingsChanged += OnNI9237SettingsChanged;
            }
        }
    }

    private void OnNI9237SettingsChanged() => SettingsChanged?.Invoke();

    /// <summary>
    /// Whether or not the device should be read at all.
    /// </summary>
    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            // Skips raising SettingsChanged when the value does not change, so assigning the same
            // value does not trigger a save.
            if (_isEnabled == value)
            {
                return;
            }

            _isEnabled = value;
            SettingsChanged?.Invoke();
        }
    }

    /// <summary>
    /// The constant delay at the back of the buffer to subtract as noise.
    /// </summary>
    [XmlIgnore]
    public TimeSpan ConstantDelayToSubtract { get; set; }

    /// <summary>
    /// Internal serialization field to support <see cref="ConstantDelayToSubtract" />. Not for consumption.
    /// </summary>
    [XmlElement("ConstantDelayMillisecondsToSubtract")]
    public int ConstantDelayToSubtractXml
    {
        // Stored as whole milliseconds, so 70.6 ms rounds to 71 and sub-millisecond precision is
        // lost on a save and reload.
        get => Convert.ToInt32(ConstantDelayToSubtract.TotalMilliseconds);
        set => ConstantDelayToSubtract = TimeSpan.FromMilliseconds(value);
    }

    /// <summary>
    /// Rotates the data from the board by 180 degrees.
    /// </summary>
    public bool RotateForceData180Degrees { get; set; }

    /// <summary>
    /// Internal serialization field to support <see cref="RotateCcw" />. Not for consumption.
    /// </summary>
    [XmlElement("RotateCcw")]
    public string? RotateCcwInternal { get; set; }

    /// <summary>
    /// The rotation in degrees that the data is being rotated in counter clockwise (0..360).
    /// </summary>
    [XmlIgnore]
    public int RotateCcw
    {
        get
        {
            // When no RotateCcw element was loaded, the older 180-degree flag provides the value:
            // true gives 180, false gives 0. The result is then cached in the string, so later
            // changes to the flag are ignored.
            RotateCcwInternal ??= (RotateForceData180Degrees ? 180 : 0).ToString(CultureInfo.InvariantCulture);
            // Parsing uses the invariant culture to match how the value is written, and throws if
            // the XML holds text that is not an integer.
            return int.Parse(RotateCcwInternal, CultureInfo.InvariantCulture);
        }
        set
        {
            // Normalizes to 0..359, because C# remainder keeps the sign: -90 gives -90, then 270;
            // 450 gives 90.
            value %= 360;
            if (value < 0)
            {
                value += 360;
            }

            RotateCcwInternal = value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Zero level info based off each individual device ID.
    /// </summary>
    [XmlElement(ElementName = "ZeroLevelInfo")]
    public List<ForcePlateZeroLevelInfoForSettings> ZeroLevelForDevices { get; set; }

    /// <summary>
    /// The <see cref="ForcePlateIdentifier" /> to use as a value type, serialized as a string.
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// Implicitly converts the current instance of the <see cref="ForcePlateDeviceSettings"/> class into the <see cref="ForcePlateIdentifier"/> it represents.
    /// </summary>
    /// <param name="fpSettings">The instance to convert into the <see cref="ForcePlateIdentifier"/> it represents.</param>
    /// <returns>An instance of a <see cref="ForcePlateIdentifier"/>.</returns>
    public static implicit operator ForcePlateIdentifier(ForcePlateDeviceSettings fpSettings) => ForcePlateIdentifier.FromStringId(fpSettings.Id);

    /// <summary>Determines if the given <see cref="ForcePlateIdentifier"/> matches this config's <see cref="ForcePlateIdentifier"/>.</summary>
    /// <param name="other">The <see cref="ForcePlateIdentifier"/> to compare against.</param>
    /// <returns>true if the string ids are equal, false otherwise.</returns>
    public bool Equals(ForcePlateIdentifier other)
    {
        if (other is null)
        {
            return false;
        }

        // Compares string ids with ordinal, case-sensitive string equality; a null Id never
        // matches.
        return other.ToStringId().Equals(Id);
    }
}
