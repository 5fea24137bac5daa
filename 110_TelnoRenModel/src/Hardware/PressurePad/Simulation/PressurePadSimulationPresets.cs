/*
 * Holds a fixed, ordered catalogue of eight simulator configurations that a caller can choose
 * between by PresetName. Each entry's Mode decides which simulator
 * PressurePadSimulators.FromSettings builds. The centre-of-pressure, stance width and orientation
 * values are read only by the foot simulators.
 */
using MotionCatalyst.Settings.Hardware;

namespace TelnoRen.Model.Hardware.PressurePad.Simulation;

/// <summary>
/// A built-in set of simulator settings.
/// </summary>
public static class PressurePadSimulationPresets
{
    /// <summary>
    /// Built once when the class is first used, so every reader gets the same list and the same
    /// settings instances. Foot length and width are never set here, so the foot presets rely on
    /// whatever defaults SimulatedPressurePadSettings supplies.
    /// </summary>
    public static readonly IReadOnlyList<SimulatedPressurePadSettings> All =
        [
            new SimulatedPressurePadSettings
            {
                // Empty plate and Random set only a name and a mode, because their simulators read
                // no other field. The single-foot presets leave StanceWidthMeters at its default.
                // The four both-feet presets differ only in stance width (0.10 to 0.26 m) or
                // toe-out angle.
                PresetName = "Empty plate",
                Mode = PressurePadSimulationMode.None
            },
            new SimulatedPressurePadSettings
            {
                PresetName = "Both feet – shoulder width",
                Mode = PressurePadSimulationMode.BothFeet,
                CopXMeters = 0,
                CopYMeters = 0,
                StanceWidthMeters = 0.18,
                OrientationDegrees = 0
            },
            new SimulatedPressurePadSettings
            {
                PresetName = "Both feet – narrow",
                Mode = PressurePadSimulationMode.BothFeet,
                CopXMeters = 0,
                CopYMeters = 0,
                StanceWidthMeters = 0.10,
                OrientationDegrees = 0
            },
            new SimulatedPressurePadSettings
            {
                PresetName = "Both feet – wide",
                Mode = PressurePadSimulationMode.BothFeet,
                CopXMeters = 0,
                CopYMeters = 0,
                StanceWidthMeters = 0.26,
                OrientationDegrees = 0
            },
            new SimulatedPressurePadSettings
            {
                PresetName = "Both feet – toed out 15°",
                Mode = PressurePadSimulationMode.BothFeet,
                CopXMeters = 0,
                CopYMeters = 0,
                StanceWidthMeters = 0.18,
                OrientationDegrees = 15
            },
            new SimulatedPressurePadSettings
            {
                PresetName = "Left foot only",
                Mode = PressurePadSimulationMode.LeftFoot,
                CopXMeters = 0,
                CopYMeters = 0,
                OrientationDegrees = 0
            },
            new SimulatedPressurePadSettings
            {
                PresetName = "Right foot only",
                Mode = PressurePadSimulationMode.RightFoot,
                CopXMeters = 0,
                CopYMeters = 0,
                OrientationDegrees = 0
            },
            new SimulatedPressurePadSettings
            {
                PresetName = "Random",
                Mode = PressurePadSimulationMode.Random
            }
        ];
}
