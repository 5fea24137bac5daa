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
}
