using System;

namespace MotionCatalyst.Settings.Hardware;

/// <summary>
/// Persistable settings model for the simulated pressure pad hardware.
/// </summary>
[Serializable]
public class SimulatedPressurePadSettings
{
    /// <summary>
    /// Gets or sets the simulation mode.
    /// </summary>
    public PressurePadSimulationMode Mode { get; set; }

    /// <summary>
    /// Gets or sets the X offset of the center of pressure in meters.
    /// </summary>
    public double CopXMeters { get; set; }

    /// <summary>
    /// Gets or sets the Y offset of the center of pressure in meters.
    /// </summary>
    public double CopYMeters { get; set; }

    /// <summary>
    /// Gets or sets the stance width in meters.
    /// </summary>
    public double StanceWidthMeters { get; set; } = 0.18d;

    /// <summary>
    /// Gets or sets the foot length in meters.
    /// </summary>
    public double FootLengthMeters { get; set; } = 0.25d;

    /// <summary>
    /// Gets or sets the foot width in meters.
    /// </summary>
    public double FootWidthMeters { get; set; } = 0.09d;

    /// <summary>
    /// Gets or sets the orientation in degrees.
    /// </summary>
    public double OrientationDegrees { get; set; }

    /// <summary>
    /// Gets or sets the selected preset name.
    /// </summary>
    public string PresetName { get; set; }

    /// <summary>
    /// Creates a copy of the settings.
    /// </summary>
    /// <returns>A copied settings instance.</returns>
    public SimulatedPressurePadSettings Clone()
    {
        // Every member is copied. PresetName has no initializer here, so a freshly constructed pad
        // has a null preset name, unlike the force plate's "Empty plate". A new property left out
        // of this list reverts to its default in the copy.
        return new SimulatedPressurePadSettings
        {
            Mode = Mode,
            CopXMeters = CopXMeters,
            CopYMeters = CopYMeters,
            StanceWidthMeters = StanceWidthMeters,
            FootLengthMeters = FootLengthMeters,
            FootWidthMeters = FootWidthMeters,
            OrientationDegrees = OrientationDegrees,
            PresetName = PresetName
        };
    }
}
