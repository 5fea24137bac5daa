/*
 * Splits a 32-bit timestamp register into seconds in bits 25–31 (0–127), cycle count in bits 12–24
 * (0–8191) and offset in bits 0–11 (0–4095), and converts those parts into a TimeSpan.
 */
using MelraLin.Video.PointGrey.Interop;

namespace MelraLin.Video.PointGrey;

internal static class PointGreyUtils
{
    public static fc2TimeStamp InterpretTimeStamp(uint integer)
    {
        const uint bl0 = 127u << 25;
        uint cycleSeconds = (integer & bl0) >> 25;

        const uint bl1 = 8191 << 12;
        uint cycleCount = (integer & bl1) >> 12;

        const uint bl2 = 4095;
        uint cycleOffset = (integer & bl2);

        return new fc2TimeStamp()
        {
            cycleSeconds = cycleSeconds,
            cycleCount = cycleCount,
            cycleOffset = cycleOffset
        };
    }

    // Note:
    //      always call this to compute the full time that include reference to camera time epoch on the particular use request
    public static TimeSpan ParseCameraCycleTime(ulong cycleSeconds, uint cycleCount, uint cycleOffset, fc2InterfaceType interfaceType)
    {
        TimeSpan timeBySeconds = TimeSpan.FromSeconds(cycleSeconds);
        // Counts 8000 cycles per second, so a cycle count of 4000 adds 0.5 s.
        TimeSpan timeByCycle = TimeSpan.FromTicks((long)((cycleCount * (ulong)TimeSpan.TicksPerSecond) / 8000));
        TimeSpan timeByOffset;
        // Only IEEE1394 adds the offset, at 24,568,000 units per second. Every other interface
        // ignores the offset field.
        if (interfaceType == fc2InterfaceType.FC2_INTERFACE_IEEE1394)
        {
            timeByOffset = TimeSpan.FromTicks((long)((cycleOffset * (ulong)TimeSpan.TicksPerSecond) / 24568000));
        }
        else
        {
            timeByOffset = TimeSpan.Zero;
        }
        return timeBySeconds + timeByCycle + timeByOffset;
    }
}
