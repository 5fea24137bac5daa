/*
 * Lets a buffering device report the time interval its buffered data covers.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Collect.Core.Calibration;
using System.Reactive;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.Utils.Types;

namespace MelraLin.Collect.Core
{
    public interface IBufferingDataIntervalDevice {
        TimeInterval GetAvailableDataInterval();
    }
}
