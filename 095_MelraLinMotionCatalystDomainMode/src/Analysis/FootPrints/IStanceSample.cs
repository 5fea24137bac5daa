/*
 * Read-only view of one timed stance sample with a validity flag. Foot centres, stance angle,
 * depth and width are nullable, so each may be missing. Center and Orientation are marked as
 * derived properties.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using System;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints
{
    public interface IStanceSample
    {
        public TimeSpan Time { get; }
        public bool IsValid { get; }

        public Length2d? LeftFootCenter { get; }
        public Length2d? RightFootCenter { get; }

        public Angle? StanceAngle { get; }
        public Length? StanceDepth { get; }
        public Length? StanceWidth { get; }

        //Derived properties
        public Length2d Center { get; }
        public StanceOrientation Orientation { get; }
    }
    
}
