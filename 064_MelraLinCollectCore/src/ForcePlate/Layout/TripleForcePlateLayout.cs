/*
 * Arranges three force plates, one at the back and two side by side at the front. The origin sits
 * at the middle of the back-to-front gap along Y and at the middle of the lateral gap along X. The
 * constructor computes the combined area and each rectangle once, and SensorTotalAreaRects lists
 * them as back, front left, front right.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace MelraLin.Collect.Core.ForcePlate.Layout;
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

public sealed class TripleForcePlateLayout : IForcePlateLayout
{
    public TripleForcePlateLayout(
        Length2d backPlateSize,
        Length2d frontLeftPlateSize,
        Length2d frontRightPlateSize,
        Length backToFrontGap,
        Length lateralGap)
    {
        var totalLateralCoverage = frontLeftPlateSize.X + lateralGap + frontRightPlateSize.X;

        // The X extent is the wider of the front row and the back plate. For example, fronts of 40
        // cm each with a 10 cm gap give 90 cm, which beats an 80 cm back plate.
        var frontWidth = Length.FromMeters(Math.Max(totalLateralCoverage.Meters, backPlateSize.X.Meters));

        // The Y extent stacks the back length, the gap and the longer front plate, for example 40
        // + 10 + 40 = 90 cm.
        var totalWidthRange = backPlateSize.Y + backToFrontGap + 
            Length.FromMeters(Math.Max(frontLeftPlateSize.Y.Meters, frontRightPlateSize.Y.Meters));

        TotalArea = new Length2d(frontWidth, totalWidthRange);

        // The back plate's front edge lands at -backToFrontGap/2. With a gap of 10 and a back
        // length of 40, the centre is at -25, spanning -45 to -5 cm.
        var centerY = -(backToFrontGap + backPlateSize.Y) / 2;
        BackSensorTotalAreaRect = SIRectangle.FromCentered(new Length2d(Length.Zero, centerY), backPlateSize.X, backPlateSize.Y);

        // Both front plates are centred at half the gap plus half the longer front length, so a
        // shorter plate does not touch the gap.
        var widerSingleWidth = Length.FromMeters(Math.Max(frontLeftPlateSize.Y.Meters, frontRightPlateSize.Y.Meters));
        var heightD = (backToFrontGap + widerSingleWidth) / 2;

        // The front left plate lies on positive X with its inner edge at +lateralGap/2; the front
        // right plate below mirrors it on negative X.
        var widthDL = (frontLeftPlateSize.X + lateralGap) / 2;
        FrontLeftSensorTotalAreaRect = SIRectangle.FromCentered(new Length2d(widthDL, heightD), frontLeftPlateSize.X, frontLeftPlateSize.Y);


        var widthDR = -(frontRightPlateSize.X + lateralGap) / 2;
        FrontRightSensorTotalAreaRect = SIRectangle.FromCentered(new Length2d(widthDR, heightD), frontRightPlateSize.X, frontRightPlateSize.Y);

        SensorTotalAreaRects = [BackSensorTotalAreaRect, FrontLeftSensorTotalAreaRect, FrontRightSensorTotalAreaRect];
    }

    public Length2d TotalArea { get; }
    public SIRectangle BackSensorTotalAreaRect { get; }
    public SIRectangle FrontLeftSensorTotalAreaRect { get; }
    public SIRectangle FrontRightSensorTotalAreaRect { get; }
    public IReadOnlyList<SIRectangle> SensorTotalAreaRects { get; }
}

#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
