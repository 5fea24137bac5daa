/*
 * Describes one timestamped foot stance: each foot's center, the overall center, the stance angle,
 * depth and width, and an IsValid flag.
 */
using System;
using UnitsNet;

namespace TelnoRen.Model.Interfaces.Analysis.FootPrints
{
    public interface IStanceInfo

    {
        TimeSpan Time { get; }
        /// <summary>
        /// Check IsValid before using the measurements.
        /// </summary>
        bool IsValid { get; }
        Length2d LeftFootCenter { get; }
        Length2d RightFootCenter { get; }
        Angle StanceAngle { get; }
        Length StanceDepth { get; }
        Length StanceWidth { get; }
        Length2d Center { get; }
    }
}
