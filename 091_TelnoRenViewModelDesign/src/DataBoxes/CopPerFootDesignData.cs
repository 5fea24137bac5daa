/*
 * Supplies the centre-of-pressure data box with constant points in centimetres, one per foot plus
 * a combined centre, inside an area built from a zero origin and a 98 by 50 cm value, with
 * IsOutSideVisibleCopPath false.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces.DataBoxes;

namespace TelnoRen.ViewModel.Design.DataBoxes;

public sealed class CopPerFootDesignData : ICopPerFootData
{
    public CopPerFootDesignData()
    {
        AreaRect = new RectWithUnits(Length2d.Zero, Length2d.FromCentimeters(98.0, 50.0), new Length2d());
        LeftFootCop = Length2d.FromCentimeters(25.0, 25.0);
        // The centre lies midway between the feet: x is (25+75)/2 = 50 cm and y is (25+15)/2 = 20
        // cm.
        CenterCop = Length2d.FromCentimeters(50.0, 20.0);
        RightFootCop = Length2d.FromCentimeters(75.0, 15.0);
        IsOutSideVisibleCopPath = false;
    }

    public RectWithUnits AreaRect { get; }
    public Length2d? CenterCop { get; }
    public Length2d? LeftFootCop { get; }
    public Length2d? RightFootCop { get; }
    public bool IsOutSideVisibleCopPath { get; }
    public string LeftFootLabel { get; set; }
    public string RightFootLabel { get; set; }
}
