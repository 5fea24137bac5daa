/*
 * Lighting control device kinds; None, value 0, is the default.
 */
namespace MotionCatalyst.Settings.Hardware.Lights
{
    public enum LightingControlDeviceType
    {
        None,
        Flare,
        FlareFake
    }
}
