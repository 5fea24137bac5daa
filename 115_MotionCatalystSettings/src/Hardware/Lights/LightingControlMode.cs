/*
 * Lighting control modes numbered from Manual, 0, to Automatic, 2.
 */
namespace MotionCatalyst.Settings.Hardware.Lights
{
    public enum LightingControlMode
    {
        Manual,
        SemiAutomatic,
        Automatic
    }
}
