/*
 * Exposes the precision clock that a camera acquisition scope provides.
 */
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.Core;

public interface ICameraAcquisitionScope
{
    IPrecisionClock Clock { get; }
}
