namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Kalibrierungswerte für den Drucksensor
/// </summary>
/// <remarks>
/// Ist verantwortlich für die berechnung der Compression (% Druck für einen Sensor)
/// Wird verwendet, um die RawValues in ein Pressure-Dictionary umzuwandeln
/// </remarks>
public sealed record PressureFilterConfig(
    BaselineConfig ZeroSetFilter,
    PressureNoiseFilterConfig NoiseFilter,
    PressureThresholdFilterConfig ThresholdFilter)
{
    /// <summary>
    /// Konfiguration zum Starten der Zero-Set-Filter-Berechnung
    /// </summary>
    public PressureFilterConfig(PressureNoiseFilterConfig noiseFilter)
        : this(BaselineConfig.None, noiseFilter, PressureThresholdFilterConfig.None)
    {
    }

    /// <summary>
    /// Konfiguration zum Starten der Zero-Set-Filter-Berechnung
    /// </summary>
    public PressureFilterConfig(BaselineConfig zeroSetFilter, PressureNoiseFilterConfig noiseFilter)
        : this(zeroSetFilter, noiseFilter, PressureThresholdFilterConfig.None)
    {
    }

    /// <summary>
    /// The shorter constructors fill each filter that is not passed with its None value. This
    /// instance sets all three filters to None and is shared by every user.
    /// </summary>
    public static PressureFilterConfig None = new(BaselineConfig.None, PressureNoiseFilterConfig.None, PressureThresholdFilterConfig.None);
};
