/*
 * States a pressure pad reports while starting, measuring and setting its zero point.
 */
namespace TelnoRen.Collect.Interfaces.Structures
{
    public enum PressurePadEvents
    {
        Initializing,
        Ready,
        NotReady,
        MeasureStart,
        MeasureStop,
        ZeroSetting,
        ZeroSetFailed,
        ZeroSet
    }
}
