namespace MotionCatalyst.Settings.Program;

public enum SensorPlateParticipationSetting
{
    /// <summary>
    /// Enabled is value 0 and is the default.
    /// </summary>
    Enabled,
    Disabled,
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    Active = Enabled,
    Inactive = Disabled,
    Absent = 2,
}
