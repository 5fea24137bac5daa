/*
 * Decides whether a pressure frame carries more total force than a threshold. Each nonzero cell's
 * raw value is divided by the sample scale, read in the sample's pressure unit, multiplied by the
 * fixed cell area, and added to a running force. The method returns true as soon as that total
 * exceeds the threshold.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Utils.Extensions;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.Model.Analysis.Pressure;

public sealed class PressureSampleThresholdFilter
{
    private readonly Area _cellArea;
    private readonly Force _threshold;

    public PressureSampleThresholdFilter(Force threshold,
        Area cellArea
    )
    {
        _threshold = threshold;
        _cellArea = cellArea;
    }

    public bool CheckSampleAboveThreshold(int[,] src,
        MelraLin.Collect.Core.PressurePad.PressureSample sample)
    {
        // A sample without a unit cannot be converted to pressure, so it throws.
        // PressureDataProcessor calls this only when Unit has a value.
        if (!sample.Unit.HasValue)
        {
            throw new ArgumentException("Sample has Undefined pressure unit", nameof(sample))
                .AddData(sample.Unit, "sample.Unit");
        }

        var rows = src.GetLength(0);
        var cols = src.GetLength(1);

        var totalSampledPressure = UnitsNet.Pressure.Zero;
        var totalSampledForce = Force.Zero;

        for (var row = 0; row < rows; row++)
        {
            for (var col = 0; col < cols; col++)
            {
                var rawValue = src[row, col];
                if (rawValue == 0)
                {
                    continue;
                }

                // Example: a raw value of 250 with scale 10 becomes a pressure of 25 in the
                // sample's unit.
                var pressure = new UnitsNet.Pressure(rawValue / sample.Scale, sample.Unit.Value);

                totalSampledPressure += pressure;

                var force = pressure * _cellArea;

                totalSampledForce += force;

                // Stops at the first cell that pushes the total strictly above the threshold. An
                // all-zero frame, or one that only reaches the threshold exactly, returns false.
                if (totalSampledForce > _threshold)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
