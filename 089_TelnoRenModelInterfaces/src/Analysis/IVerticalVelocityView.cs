/*
 * Holds time-stamped vertical speed samples in a mutable List.
 */
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IVerticalVelocityView
{
    List<TimeSample<Speed>> Samples { get; }
}
