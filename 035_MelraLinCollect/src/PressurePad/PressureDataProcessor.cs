/*
 * Turns raw pressure pad samples into processed copies. An optional noise filter, chosen once in
 * the constructor, is applied to the cell grid, and the result is then flipped, mirrored and
 * rotated for device orientation and subject handedness. The orientation flags come either as
 * arguments or from delegates supplied to the longer constructor, which otherwise default to
 * false. With no filter, or with every filter parameter near zero, the grid is copied unchanged.
 */
using System;
using System.Linq;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Common.Units;
using TelnoRen.Utilities.Math;

namespace MelraLin.Collect.PressurePad
{
    public class PressureDataProcessor
    {
        public double[] FilterParameters
        {
            // Null when the filter type is None, and the setter then does nothing, so parameters
            // are never kept without a filter.
            get => _filter?.Parameters;
            set
            {
                if (_filter != null)
                {
                    _filter.Parameters = value;
                }
            }
        }

        public PressureDataFilterType FilterType { get; set; }

        public PressureDataProcessor(PressureDataFilterType filterType, double[] filterParameterValues, Length2d cellSpacing)
        {
            if (filterType == PressureDataFilterType.None)
            {
                _filter = null;
                // Returning here leaves FilterType at its default value and skips the parameter
                // assignment at the end.
                return;
            }
            else if (filterType == PressureDataFilterType.AreaNoiseFilter2D)
            {
                // With a 0.02 m area and 0.005 m spacing on both axes, the filter gets a 4 by 4
                // cell area; Convert.ToInt16 rounds to the nearest whole cell, so 0.018 m gives
                // 3.6 and then 4.
                var parameters = new AreaNoiseFilter2DParameters(filterParameterValues);
                // The area is AreaSizeMeters square, in whole cells of the spacing: X gives the
                // columns, Y the rows.
                _filter = new AreaNoiseFilter2D(Convert.ToInt16(parameters.AreaSizeMeters / cellSpacing.X.Meters),
                    Convert.ToInt16(parameters.AreaSizeMeters / cellSpacing.Y.Meters),
                    parameters.T1, parameters.T2, parameters.MinAboveThresholdCount, false);
            }
            else
            {
                // Unsupported filter types fail when the processor is built, not when the first
                // sample is processed.
                throw new NotImplementedException("PressureDataFilterType: " + filterType.ToString());
            }

            FilterType = filterType;
            // Goes through the property setter, which forwards the values to the filter just
            // created.
            FilterParameters = filterParameterValues;
        }

        /// <summary>
        /// Handedness, flip and mirror are read through the delegates on each Process call.
        /// </summary>
        public PressureDataProcessor(PressureDataFilterType filterType, double[] filterParameterValues, Length2d cellSpacing,
            Func<bool> isSubjectLeftHanded, Func<bool> deviceFlip, Func<bool> deviceMirror)
            : this(filterType, filterParameterValues, cellSpacing)
        {
            _isSubjectLeftHanded = isSubjectLeftHanded;
            _deviceFlip = deviceFlip;
            _deviceMirror = deviceMirror;
        }

        public PressureSample Process(PressureSample sample)
        {
            // The delegates are read for every sample, so a change in handedness or device
            // orientation takes effect from the next sample without building a new processor.
            return Process(sample, _isSubjectLeftHanded(), _deviceFlip(), _deviceMirror());
        }

        public PressureSample Process(PressureSample sample, bool isSubjectLeftHanded, bool deviceFlip, bool deviceMirror)
        {
            // Filtering writes into a new array sized from the sample's rows and columns, and the
            // new sample takes over the input's spacing, unit, scale and time.
            var processedData = new int[sample.Rows, sample.Columns];
            Filter(sample.Data, processedData);
            var result = new PressureSample(processedData, sample.CellSpacing, sample.Unit, sample.Scale, sample.Time);
            result.Data.FlipMirrorRotate(deviceMirror, deviceFlip, isSubjectLeftHanded);
            return result;
        }

        private void Filter(int[,] src, int[,] dst)
        {
            if (src == null)
            {
                throw new ArgumentNullException(nameof(src));
            }

            if (dst == null)
            {
                throw new ArgumentNullException(nameof(dst));
            }

            // Parameters that are all below 0.001 in magnitude count as filtering off, so a filter
            // configured with zeros passes the data through unchanged.
            if (_filter == null
                || _filter.Parameters.All(p => Math.Abs(p) < 0.001))
            {
                // Rows are taken from src and columns from dst; when Process calls this, both
                // arrays have the same shape.
                int rows = src.GetLength(0);
                int columns = dst.GetLength(1);
                // ReSharper disable once InconsistentNaming
                for (int i = 0; i < rows; i++)
                {
                    // ReSharper disable once InconsistentNaming
                    for (int j = 0; j < columns; j++)
                    {
                        dst[i, j] = src[i, j];
                    }
                }
            }
            else
            {
                var filtered = _filter.FilterNoise(src);
                // Array.Copy treats both grids as flat, row-major sequences of elements, so dst
                // must hold at least as many elements as the filter returns.
                Array.Copy(filtered, dst, filtered.Length);
            }
        }

        private readonly IFilter2D _filter;
        private readonly Func<bool> _isSubjectLeftHanded = () => false;
        private readonly Func<bool> _deviceFlip = () => false;
        private readonly Func<bool> _deviceMirror = () => false;
    }
}
