/*
 * Places two force plates side by side along X with an optional gap and works out the combined
 * area and each plate's rectangle in the constructor. X = 0 is the middle of the gap, both plates
 * are centred on Y = 0, and a null gap counts as zero.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace MelraLin.Collect.Core.ForcePlate.Layout;
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

public sealed class DualForcePlateLayout : IDualForcePlateLayout
{
    public DualForcePlateLayout(
        Length2d leftPlateSize,
        Length2d rightPlateSize,
        Length? gap = null)
    {
        // Total X is both widths plus the gap. Y is the larger of the two lengths.
        TotalArea = new Length2d(
            leftPlateSize.X + rightPlateSize.X + (gap ?? Length.Zero),
            leftPlateSize.Y > rightPlateSize.Y ? leftPlateSize.Y : rightPlateSize.Y);


        // The right plate sits on negative X. For example, a width of 50 cm and a gap of 10 cm
        // give a centre of -30 cm, spanning -55 to -5 cm.
        RightSensorTotalAreaRect = SIRectangle.FromCentered(
            new Length2d(
                (-rightPlateSize.X - (gap ?? Length.Zero)) / 2,
                Length.Zero),
            rightPlateSize.X,
            rightPlateSize.Y);
        
        // The left plate mirrors it on positive X; with unequal widths only the gap, not the pair,
        // is centred on 0.
        LeftSensorTotalAreaRect = SIRectangle.FromCentered(
            new Length2d(
                (leftPlateSize.X + (gap ?? Length.Zero)) / 2,
                Length.Zero),
            leftPlateSize.X,
            leftPlateSize.Y);
    }

    public Length2d TotalArea { get; }
    public SIRectangle RightSensorTotalAreaRect { get; }
    public SIRectangle LeftSensorTotalAreaRect { get; }
}

#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
