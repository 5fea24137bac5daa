/*
 * A single player choice, FFSM2, numbered 0 and so the default.
 */
namespace MotionCatalyst.Settings.Program
{
    public enum VideoPlayerType
    {
        FFSM2 = 0
    }
}
