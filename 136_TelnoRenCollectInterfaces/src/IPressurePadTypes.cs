/*
 * Lists pressure pad states, including the zero-setting outcomes, and the pad types, each tagged
 * with a StringValue attribute.
 */
namespace TelnoRen.Collect.Interfaces
{
    public enum PressurePadEvents
    {
        Initializing = 0,
        Ready = 1,
        NotReady = 2,
        MeasureStart = 3,
        MeasureStop = 4,
        ZeroSetting = 5,
        ZeroSetFailed = 6,
        ZeroSet = 7,
    }

    public enum PressurePadType
    {
        [TelnoRen.Common.Interfaces.StringValue("Tactilus")]
        Tactilus,
    }
}
