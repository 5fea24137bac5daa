/*
 * Holds time-stamped rotational force frames as a read-only collection.
 */
using System.Collections.ObjectModel;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IRotationalForceView
{
    ReadOnlyCollection<TimeSample<RotationalForceViewFrame>> Frames { get; }
}
