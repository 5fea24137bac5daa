/*
 * Computes the straight-line distance between two plate points in meters and returns it as a
 * UnitsNet Length.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.ForcePlate.Extensions;

public static class Length2dDistanceExtensions
{
    /// <summary>
    /// Straight-line distance between two points of the plate.
    /// </summary>
    public static Length DistanceTo(this Length2d point, Length2d other)
    {
        // Converting both points to meters first lets coordinates stored in different length units
        // be subtracted correctly.
        double dx = point.X.Meters - other.X.Meters;
        double dy = point.Y.Meters - other.Y.Meters;
        // For example, (0,0) and (3,4) meters give sqrt(9+16) = 5 meters.
        return Length.FromMeters(Math.Sqrt(dx * dx + dy * dy));
    }
}
