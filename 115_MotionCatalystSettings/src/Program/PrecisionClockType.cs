/*
 * Two clock choices; MultiMedia is the default 0 and QPC is 1.
 */
namespace MotionCatalyst.Settings.Program
{
    public enum PrecisionClockType
    {
        MultiMedia,
        QPC
    }
}
