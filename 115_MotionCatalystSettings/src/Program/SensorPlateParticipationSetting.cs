namespace MotionCatalyst.Settings.Program;

public enum SensorPlateParticipationSetting
{
    /// <summary>
    /// Enabled is value 0 and is the default.
    /// </summary>
    Enabled,
    Disabled
}
