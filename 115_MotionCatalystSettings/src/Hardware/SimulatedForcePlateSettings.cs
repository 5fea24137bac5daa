using System;

namespace MotionCatalyst.Settings.Hardware;

/// <summary>
/// Persistable settings model for the simulated force plate hardware.
/// </summary>
[Serializable]
public class SimulatedForcePlateSettings
{
    /// <summary>
    /// Gets or sets the simulation mode.
    /// </summary>
    public ForcePlateSimulationMode Mode { get; set; }

    /// <summary>
    /// Gets or sets the mass in kilograms.
    /// </summary>
    public double MassKg { get; set; } = 80.0d;

    /// <summary>
    /// Gets or sets the X offset of the center of pressure in meters.
    /// </summary>
    public double CopXMeters { get; set; }

    /// <summary>
    /// Gets or sets the Y offset of the center of pressure in meters.
    /// </summary>
    public double CopYMeters { get; set; }

    /// <summary>
    /// Gets or sets the frequency in hertz.
    /// </summary>
    public double FrequencyHz { get; set; } = 0.5d;

    /// <summary>
    /// Gets or sets the amplitude in newtons.
    /// </summary>
    public double AmplitudeNewtons { get; set; } = 200.0d;

    /// <summary>
    /// Gets or sets the amplitude in kilograms-force.
    /// </summary>
    public double AmplitudeKgf { get; set; } = 10.0d;

    /// <summary>
    /// Gets or sets the selected preset name.
    /// </summary>
    public string PresetName { get; set; } = "Empty plate";

    /// <summary>
    /// Creates a copy of the settings.
    /// </summary>
    /// <returns>A copied settings instance.</returns>
    public SimulatedForcePlateSettings Clone()
    {
        // The copy is shallow but complete for this type: every member is a value type or an
        // immutable string, so the clone shares no mutable state with the source. Any property
        // added later must be listed here too, or the clone silently resets it to its default (for
        // example MassKg back to 80).
        return new SimulatedForcePlateSettings
        {
            Mode = Mode,
            MassKg = MassKg,
            CopXMeters = CopXMeters,
            CopYMeters = CopYMeters,
            FrequencyHz = FrequencyHz,
            AmplitudeNewtons = AmplitudeNewtons,
            AmplitudeKgf = AmplitudeKgf,
            PresetName = PresetName
        };
    }
}
