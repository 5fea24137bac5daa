using System;
using MelraLin.Utils.Types;
using TelnoRen.Utilities.Math;

namespace TelnoRen.Model.Analysis.Pressure
{
    /// <summary>
    /// The area noise filter built from the pad's cell size and the filter parameters: the area is
    /// AreaSizeMeters square in whole cells (width gives the columns, height the rows), the cell
    /// itself not counted, as MelraLin.Collect's PressureDataProcessor sets up the same filter.
    /// </summary>
    internal sealed class AreaNoiseFilter2D : TelnoRen.Common.Units.AreaNoiseFilter2D
    {
        public AreaNoiseFilter2D(SizeF cellSize, AreaNoiseFilter2DParameters parameters)
            : base(Convert.ToInt16(parameters.AreaSizeMeters / cellSize.Width),
                Convert.ToInt16(parameters.AreaSizeMeters / cellSize.Height),
                parameters.T1, parameters.T2, parameters.MinAboveThresholdCount, false)
        {
        }

        /// <summary>
        /// Filters src into dst, which has the same dimensions.
        /// </summary>
        public void FilterNoise(int[,] src, int[,] dst)
        {
            var filtered = FilterNoise(src);
            Array.Copy(filtered, dst, filtered.Length);
        }
    }
}
