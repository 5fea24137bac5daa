/*
 * Carries the outline results for one footprint: an angle, the toe, heel and overall centers as 2D
 * lengths, and optional regional pressure levels.
 */
using System.Runtime.CompilerServices;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace TelnoRen.Model.Interfaces.Analysis.FootPrints;

public sealed class FootprintOutlineAnalysis
{
    public Angle Angle { get; set; }
    public Length2d ToeCenter { get; set; }
    public Length2d HeelCenter { get; set; }
    public Length2d Center { get; set; }
    public FootPressure? FootPressure { get; set; }
}
