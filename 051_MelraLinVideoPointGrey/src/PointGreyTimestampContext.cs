/*
 * Turns successive camera cycle timestamps into a continuous time by counting wraparounds of the
 * seconds field, which runs from 0 to 127. State carries over between calls, so each instance must
 * receive one camera's readings in order.
 */
using MelraLin.Video.Common;
using MelraLin.Video.PointGrey.Interop;

namespace MelraLin.Video.PointGrey;

internal sealed class PointGreyTimestampContext : ITimestampContext<fc2TimeStamp>
{
    #region Fields

    private readonly fc2InterfaceType _interfaceType;
    private ulong? _previousCycleSeconds;
    private ulong _cycle;

    #endregion Fields

    #region Constructors

    public PointGreyTimestampContext(fc2InterfaceType interfaceType)
    {
        _interfaceType = interfaceType;
    }

    #endregion Constructors

    #region Methods

    public TimeSpan ParseCameraTime(fc2TimeStamp cameraTimestamp)
    {
        ulong cycleSeconds = (ulong)cameraTimestamp.cycleSeconds;
        if (_previousCycleSeconds.HasValue)
        {
            if (cycleSeconds < _previousCycleSeconds.Value)
            {
                _cycle++;
            }
        }
        _previousCycleSeconds = cycleSeconds;

        // For example, a previous reading of 127 followed by 3 raises _cycle to 1, giving 3 + 128
        // = 131 s.
        cycleSeconds += _cycle * 128UL;

        return PointGreyUtils.ParseCameraCycleTime(cycleSeconds, cameraTimestamp.cycleCount, cameraTimestamp.cycleOffset, _interfaceType);
    }

    #endregion Methods
}
