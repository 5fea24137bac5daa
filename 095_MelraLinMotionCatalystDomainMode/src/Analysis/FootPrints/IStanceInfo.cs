/*
 * Describes one stance sample at a point in time: optional foot centres, stance angle, depth and
 * width, plus a non-nullable centre and an orientation.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;

public interface IStanceInfo {
    TimeSpan     Time { get; }
    bool         IsValid { get; }
    Length2d?    LeftFootCenter { get; }
    Length2d?    RightFootCenter { get; }
    Angle?       StanceAngle { get; }
    Length?      StanceDepth { get; }
    Length?      StanceWidth { get; }
    Length2d     Center { get; }
    StanceOrientation Orientation { get; }
}
