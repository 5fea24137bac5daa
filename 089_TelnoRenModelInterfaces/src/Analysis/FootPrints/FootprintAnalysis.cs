/*
 * Mutable holder for one foot's analysed footprint: its angle, toe, heel and overall centers as 2D
 * lengths, and its pressure data.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace TelnoRen.Model.Interfaces.Analysis.FootPrints;

public sealed class FootprintAnalysis
{
    public Angle Angle
    {
        get;
        set;
    }

    public Length2d ToeCenter
    {
        get;
        set;
    }

    public Length2d HeelCenter
    {
        get;
        set;
    }

    public Length2d Center
    {
        get;
        set;
    }

    public FootPressure FootPressure
    {
        get;
        set;
    }
}
