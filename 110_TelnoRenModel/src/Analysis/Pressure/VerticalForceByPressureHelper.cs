/*
 * Converts pressure frames into time-stamped vertical force. All cell values are summed, divided
 * once by the sample scale, read in the sample's unit as pressure, and multiplied by one cell's
 * area. The list method applies this to every sample using the layout's cell spacing.
 */
using System.Collections.Generic;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Utilities.Math;
using UnitsNet;

namespace TelnoRen.Model.Analysis.Pressure;

public static class VerticalForceByPressureHelper
{
    public static List<TimeSample<Force>> GetVerticalForceByPressure(IPressurePadLayout layout,
        IReadOnlyList<MelraLin.Collect.Core.PressurePad.PressureSample> samples
    )
    {
        var cellSize = layout.CellSpacing;

        var verticalForceDataPoints = new List<TimeSample<Force>>(samples.Count);
        for (var i = 0; i < samples.Count; i++)
        {
            verticalForceDataPoints.Add(ToForceSample(samples[i], cellSize));
        }

        return verticalForceDataPoints;
    }

    public static TimeSample<Force> ToForceSample(MelraLin.Collect.Core.PressurePad.PressureSample pressureSample, Length2d senselSize)
    {
        var cellArea = senselSize.X * senselSize.Y;

        // A sample without a unit yields zero force at its own time rather than throwing.
        if (!pressureSample.Unit.HasValue)
        {
            return new TimeSample<Force>(pressureSample.Time, Force.Zero);
        }

        var data = pressureSample.Data;
        var rows = pressureSample.Rows;
        var cols = pressureSample.Columns;
        // Scaling is applied to the sum, not per cell. Example: three cells of 100 with scale 10
        // give a pressure of 30, which is then multiplied by the cell area to give force.
        var sum = UnitsNet.Pressure.From(ArrayMath.Sum2D(data,
            rows,
            cols
        ) / pressureSample.Scale, pressureSample.Unit.Value);

        return new TimeSample<Force>(pressureSample.Time,
            sum * cellArea);
    }
}
