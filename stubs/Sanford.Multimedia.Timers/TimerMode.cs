// Stand-in for Sanford.Multimedia.Timers (Win32 multimedia timer): whether the timer ticks once or
// every period.
namespace Sanford.Multimedia.Timers
{
    public enum TimerMode
    {
        OneShot,
        Periodic
    }
}
