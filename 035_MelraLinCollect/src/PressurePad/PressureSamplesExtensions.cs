/*
 * Adjusts pressure-pad samples in place. ApplyPressurePadMultipliers scales each cell of each
 * sample by a factor chosen from the cell's distance, in cells, to the centre of its pad. The left
 * or single pad and the right pad each have their own centre and edge multipliers. The two
 * orientation helpers reorder each sample's data array, and the call is skipped when no change is
 * requested.
 */
namespace MelraLin.Collect.PressurePad;

using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Math;
using global::MotionCatalyst.Settings.Hardware;
using UnitsNet;

public static class PressureSamplesExtensions
{
    public static void ApplyPressurePadMultipliers(this IEnumerable<PressureSample> samples,
                                                   IPressurePadLayout              pressurePadLayout,
                                                   PressurePadMultiplierSettings   multiplierSettings)
    {
        ArgumentNullException.ThrowIfNull(samples);
        ArgumentNullException.ThrowIfNull(pressurePadLayout);
        ArgumentNullException.ThrowIfNull(multiplierSettings);

        // An empty sequence returns here, before First() is needed for the cell spacing.
        if (samples.IsNullOrEmpty())
        {
            return;
        }

        var centerAreaRadius = Length.FromCentimeters(multiplierSettings.CenterAreaRadiusCentimeters);
        // The centre-area radius is measured in cells, using the first sample's horizontal
        // spacing: 5 cm over 1 cm spacing gives 5. Convert.ToInt16 rounds to nearest, with ties to
        // even, and throws OverflowException beyond the short range.
        var centerCircleRadiusInPadCells = Convert.ToInt16(centerAreaRadius.Meters
                                                                  / samples.First().CellSpacing.X.Meters);

        // This is half the smaller internal pad dimension, so 48 rows by 32 columns gives 16.
        int   innerCircleRadius          = Math.Min(pressurePadLayout.InternalPadRows, pressurePadLayout.InternalPadColumns) / 2;
        int   outerCircleRadius          = centerCircleRadiusInPadCells;
        int   centerRowCell              = pressurePadLayout.InternalPadRows / 2;

        foreach (PressureSample sample in samples)
        {
            for (var rowCell = 0; rowCell < sample.Rows; rowCell++)
            {
                for (var columnCell = 0; columnCell < sample.Columns; columnCell++)
                {
                    bool  isCoveredByLeftOrSingleCenterPattern;
                    int   rightCenterCircleEdgeCell;

                    switch (pressurePadLayout.LayoutType)
                    {
                        case InternalPadLayoutType.SinglePad:
                            isCoveredByLeftOrSingleCenterPattern = true;
                            // A single pad centres on half of the layout's full Columns rather
                            // than on InternalPadColumns.
                            rightCenterCircleEdgeCell            = pressurePadLayout.Columns / 2;
                            break;
                        case InternalPadLayoutType.DualSideBySidePads:
                            // Columns in the left half of the sample use the left pad's centre.
                            // With 48 internal columns, that centre is 24 for the left pad and 72
                            // for the right.
                            isCoveredByLeftOrSingleCenterPattern = columnCell < sample.Columns / 2;
                            rightCenterCircleEdgeCell = isCoveredByLeftOrSingleCenterPattern
                                                            ? pressurePadLayout.InternalPadColumns / 2
                                                            : Convert.ToInt16(1.5 * pressurePadLayout.InternalPadColumns);
                            break;
                        default:
                            throw new NotSupportedException("InternalPadLayoutType not implemented: "
                                                          + pressurePadLayout.LayoutType);
                    }

                    var columnPosition = columnCell - rightCenterCircleEdgeCell;
                    var rowPosition    = rowCell - centerRowCell;
                    // Example: cell (row 30, column 28) with centre (24, 24) is sqrt(36 + 16),
                    // about 7.2 cells away.
                    var squaredRadius  = columnPosition * columnPosition + rowPosition * rowPosition;
                    var distanceToCenter = Math.Sqrt(squaredRadius);

                    double centralMultiplier = isCoveredByLeftOrSingleCenterPattern
                                                   ? multiplierSettings.LeftOrSinglePadCenterMultiplier
                                                   : multiplierSettings.RightPadCenterMultiplier;
                    double outerMultiplier = isCoveredByLeftOrSingleCenterPattern
                                                 ? multiplierSettings.LeftOrSinglePadEdgeMultiplier
                                                 : multiplierSettings.RightPadEdgeMultiplier;

                    // MathUtils.Lerp gets the distance, then the centre-area radius and half-pad
                    // radius as its range, then the centre and edge multipliers as the values to
                    // blend.
                    double factor = MathUtils.Lerp(distanceToCenter,
                                                   outerCircleRadius,
                                                   innerCircleRadius,
                                                   centralMultiplier,
                                                   outerMultiplier
                                                   );

                    int sampleValue              = sample.Data[rowCell, columnCell];
                    // Convert.ToInt32 rounds ties to even, so 1.25 × 10 = 12.5 stores 12. Values
                    // are replaced in place, so applying the multipliers twice compounds them.
                    int adjustedSampleValue      = Convert.ToInt32(factor * sampleValue);
                    sample.Data[rowCell, columnCell] = adjustedSampleValue;
                }
            }
        }
    }

    public static void FlipMirrorRotate(this int[,] data, bool mirror, bool flip, bool rotate180)
    {
        // When nothing is requested, the call returns without reaching the shared array helper.
        if (mirror == false && flip == false && rotate180 == false)
        {
            return;
        }

        TwoDimensionalArrayExtensions.FlipMirrorRotate(data, mirror, flip, rotate180);
    }

    public static void Rotate(this IEnumerable<PressureSample> samples)
    {
        foreach (PressureSample sample in samples)
        {
            sample.Data.FlipMirrorRotate(false, false, true);
        }
    }
}
