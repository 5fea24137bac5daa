/*
 * Two enums: the lighting control device kind and the lighting control mode.
 */
namespace TelnoRen.Model.ProgramSettings.Hardware.Lights
{
    public enum LightingControlDeviceType
    {
        None,
        Flare,
        FlareFake
    }

    public enum LightingControlMode
    {
        Manual,
        SemiAutomatic,
        Automatic
    }
}
