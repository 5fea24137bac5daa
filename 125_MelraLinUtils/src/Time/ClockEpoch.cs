/*
 * Names the zero point a precision clock's time spans count from.
 */
namespace MelraLin.Utils.Time
{
    public enum ClockEpoch
    {
        Unknown,
        SystemTime,
        FileTime,
        DateTime,
        UnixTime,
    }
}
