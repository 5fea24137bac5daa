/*
 * Every preset property builds a new SimulatedForcePlateSettings instance on each read, so a
 * caller can change the object it gets back without affecting later reads. All is filled once,
 * with its own instances. Each preset sets a Mode and only the parameters that mode reads.
 */
using MotionCatalyst.Settings.Hardware;

namespace TelnoRen.Model.Hardware.ForcePlate;

/// <summary>
/// Factory methods for preset force plate simulation settings.
/// </summary>
public static class ForcePlateSimulationPresets
{
    /// <summary>
    /// No-load mode reads no mass, frequency or amplitude, so only the mode and name are set.
    /// </summary>
    public static SimulatedForcePlateSettings EmptyPlate => new()
    {
        Mode = ForcePlateSimulationMode.NoLoad,
        PresetName = "Empty plate"
    };

    public static SimulatedForcePlateSettings Standing80KgCenter => new()
    {
        Mode = ForcePlateSimulationMode.StaticStanding,
        MassKg = 80,
        CopXMeters = 0,
        CopYMeters = 0,
        PresetName = "80kg standing center"
    };

    public static SimulatedForcePlateSettings GolfStanceLead70Kg => new()
    {
        Mode = ForcePlateSimulationMode.StaticStanding,
        MassKg = 70,
        CopXMeters = 0.02,   // lead foot 2 cm forward
        CopYMeters = -0.01,   // lead foot 1 cm to trail
        PresetName = "70kg golf stance (lead)"
    };

    public static SimulatedForcePlateSettings GolfStanceTrail70Kg => new()
    {
        Mode = ForcePlateSimulationMode.StaticStanding,
        MassKg = 70,
        CopXMeters = -0.01,
        CopYMeters = 0.01,
        PresetName = "70kg golf stance (trail)"
    };

    /// <summary>
    /// Z force swings around 75 × 9.80665 ≈ 735.5 N by 10 kgf ≈ 98.07 N, so it stays above zero. At
    /// 0.5 Hz one period is 2000 ms, so the factory trims its 5000 ms default to 4000 ms.
    /// </summary>
    public static SimulatedForcePlateSettings WeightShift05Hz => new()
    {
        Mode = ForcePlateSimulationMode.SinusoidalZWithMass,
        MassKg = 75,
        FrequencyHz = 0.5,
        AmplitudeKgf = 10,
        PresetName = "Weight shift 0.5Hz"
    };

    /// <summary>
    /// This mode reads AmplitudeNewtons, not AmplitudeKgf.
    /// </summary>
    public static SimulatedForcePlateSettings FullSinusoidal1Hz => new()
    {
        Mode = ForcePlateSimulationMode.SinusoidalAllChannels,
        FrequencyHz = 1,
        AmplitudeNewtons = 200,
        PresetName = "Full sinusoidal 1Hz"
    };

    /// <summary>
    /// Random mode takes its value ranges from code, not from these settings.
    /// </summary>
    public static SimulatedForcePlateSettings RandomLegacy => new()
    {
        Mode = ForcePlateSimulationMode.RandomLegacy,
        PresetName = "Random (legacy)"
    };

    /// <summary>All known presets for enumeration (dropdowns, tests).</summary>
    public static IReadOnlyList<SimulatedForcePlateSettings> All { get; } =
    [
        EmptyPlate, Standing80KgCenter, GolfStanceLead70Kg, GolfStanceTrail70Kg,
        WeightShift05Hz, FullSinusoidal1Hz, RandomLegacy
    ];
}
