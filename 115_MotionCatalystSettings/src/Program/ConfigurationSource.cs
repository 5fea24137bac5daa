namespace MotionCatalyst.Settings.Program;

/// <summary>
/// Determines the source of plate configuration for a slot.
/// </summary>
public enum ConfigurationSource
{
    /// <summary>Use auto-detected configuration from hardware.</summary>
    UseDetected,
    /// <summary>Override with user-specified configuration.</summary>
    Override,
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    AutoDetect = UseDetected,
    User = Override,
    LocalSettings = 2,
}
