using System;
using System.Xml.Serialization;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using TelnoRen.Utilities.Crypto;
using TelnoRen.Utilities.Math;

namespace MotionCatalyst.Settings.Hardware;

/// <summary>
/// Device Settings for pressure pad
/// </summary>
[XmlType("GlobalPressurePadSettings")]
public sealed class PressurePadDeviceSettings : IEquatable<PressurePadIdentifier>
{
    /// <summary>
    /// reflects the settings of the plates
    /// </summary>
    public event Action<bool> EnabledChanged;

    /// <summary>
    /// Reflects all other changes in this class
    /// </summary>
    internal event Action SettingsChanged;

    /// <summary>
    /// A pad is enabled by default, unlike the launch monitor settings.
    /// </summary>
    private bool _isEnabled = true;

    /// <summary>
    /// How a custom zero set happens. Defaults to <see cref="BaselineCaptureMode.Auto"/>.
    /// </summary>
    public BaselineCaptureMode CustomZeroSetMode { get; set; } = BaselineCaptureMode.Auto;

    /// <summary>
    /// Duration in seconds for each path of a custom zero set. Defaults to 2.0 seconds.
    /// </summary>
    public double BaselineDurationSeconds { get; set; } = 2.0;

    public PressurePadDeviceSettings()
    {
        SampleRate = 100;
        CustomFilterValueNoise = new AreaNoiseFilter2DParameters();
        CustomFilterTypeNoise = PressureNoiseFilterTypeEnum.AreaNoiseFilter2D;
        UseCustomFilterNoise = false;
        UseCalibration = true;
        UseInstalledTransformation = true;
        BrisaVo = new BrisaVoDeviceSettings();
        EnableUsageDiagnostics = false;
        // RotateCcw starts at zero, meaning no rotation.
        RotateCcw = 0;
    }

    public PressurePadDeviceSettings(PressurePadIdentifier id) : this()
    {
        // Only the string id is stored, and equality and the implicit cast both use it.
        Id = id.ToStringId();
    }

    /// <summary>
    /// Custom filter 2D value noise filter parameters
    /// </summary>
    [XmlElement("AreaNoiseFilter2D")]
    public AreaNoiseFilter2DParameters CustomFilterValueNoise { get; set; }

    /// <summary>
    /// Enable collecting usage diagnostics.
    /// </summary>
    public bool EnableUsageDiagnostics { get; set; }

    /// <summary>
    /// Custom filter 2D value type
    /// </summary>
    [XmlElement("FilterType")]
    public PressureNoiseFilterTypeEnum CustomFilterTypeNoise { get; set; }

    /// <summary>
    /// Enabled
    /// </summary>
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
            // EnabledChanged fires before the general SettingsChanged, so listeners of both see
            // the enabled flag first.
            EnabledChanged?.Invoke(value);
            FireChanged();
        }
    }

    /// <summary>
    /// Settings for the BrisaVo
    /// </summary>
    public BrisaVoDeviceSettings BrisaVo { get; set; }

    /// <summary>
    /// Sample Rate (must match the hardware configuration)
    /// </summary>
    public int SampleRate { get; set; }

    /// <summary>
    /// USe calibration
    /// </summary>
    public bool UseCalibration { get; set; }

    /// <summary>
    /// Use custom filter settings
    /// </summary>
    [XmlElement("UseCustomFilterSettings")]
    public bool UseCustomFilterNoise { get; set; }

    /// <summary>
    /// Use installedt transforamtion
    /// </summary>
    public bool UseInstalledTransformation { get; set; }

    /// <summary>
    /// Should the custom threshold value be used
    /// </summary>
    public bool UseCustomFilterThreshold { get; set; }

    /// <summary>
    /// Pass Threshold Filter Type
    /// </summary>
    public PressureThresholdFilterTypeEnum CustomFilterTypeThreshold { get; set; }

    /// <summary>
    /// Custom Threshhold value to use
    /// </summary>
    public double CustomFilterValueThreshold { get; set; }
    /// <summary>
    /// Use custom zero set
    /// </summary>

    public bool UseCustomZeroSet { get; set; }

    /// <summary>
    /// Build a <see cref="PressureFilterConfig"/> from current state. Single canonical translation
    /// point — collection service, orchestrators, and any other consumer call this rather than
    /// each front-end rebuilding the config.
    /// <para>
    /// Not cached: caching would require every settings mutation (set of <see cref="BaselineDurationSeconds"/>,
    /// <see cref="CustomZeroSetMode"/>, etc.) to invalidate, which is fragile against future code paths.
    /// The cost of constructing a small config object per call is negligible relative to the work
    /// each consumer does afterward.
    /// </para>
    /// </summary>
    public PressureFilterConfig GetCustomFilterSettings()
    {
        // Each filter stays None unless its Use flag is set, so stored values for a disabled
        // filter have no effect.
        var baseline = BaselineConfig.None;
        if (UseCustomZeroSet)
        {
            baseline = CustomZeroSetMode switch
            {
                BaselineCaptureMode.Auto => BaselineConfig.Auto(BaselineDurationSeconds),
                BaselineCaptureMode.Manual => BaselineConfig.Manual(),
                _ => BaselineConfig.None,
            };
        }

        var noise = PressureNoiseFilterConfig.None;
        if (UseCustomFilterNoise)
        {
            // The parameter array is cloned, so changes to the returned config do not alter these
            // settings.
            noise = new PressureNoiseFilterConfig(CustomFilterTypeNoise,
                (double[])CustomFilterValueNoise.Parameters?.Clone());
        }

        var threshold = PressureThresholdFilterConfig.None;
        if (UseCustomFilterThreshold)
        {
            threshold = new PressureThresholdFilterConfig(CustomFilterTypeThreshold, CustomFilterValueThreshold);
        }

        return new PressureFilterConfig(baseline, noise, threshold);
    }

    public string Id { get; set; }

    /// <summary>
    /// Standard equality function
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public bool Equals(PressurePadIdentifier other)
    {
        if (other is null)
        {
            return false;
        }

        // The match is ordinal on the string id, and a settings object with a null Id never
        // matches.
        return other.ToStringId().Equals(Id);
    }

    /// <summary>
    /// Cast to id
    /// </summary>
    /// <param name="ppSettings"></param>
    public static implicit operator PressurePadIdentifier(PressurePadDeviceSettings ppSettings)
    {
        // A null settings object makes this throw on the Id access.
        return PressurePadIdentifier.FromStringId(ppSettings.Id);
    }

    /// <summary>
    /// Flip it upside-down
    /// </summary>

    [XmlElement("FlippedY")]
    public bool Flip;

    /// <summary>
    /// Mirror it (rotate it 180 degrees)
    /// </summary>
    [XmlElement("FlippedX")]
    public bool Mirror;

    private void FireChanged()
    {
        SettingsChanged?.Invoke();
    }

    /// <summary>
    /// Check if any of the custom filters are enabled (true) or not (false)
    /// </summary>
    /// <returns>True if any of the flags are true, false otherwise</returns>
    public bool HasCustomFilterSettings()
    {
        // This returns true if any one of the three Use flags is set.
        return UseCustomZeroSet || UseCustomFilterNoise || UseCustomFilterThreshold;
    }

    public int RotateCcw { get; set; }
}
