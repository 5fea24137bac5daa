/*
 * Turns pressure pad frames into processed samples. The constructor builds an optional zero-set
 * processor, area noise filter and threshold filter once from the configuration. Process applies
 * zero-set, extracts the sensitive columns, checks the threshold, filters or copies, then orients
 * the frame. It returns null when the result does not match the layout size, logging that mismatch
 * once per instance. ProcessRaw zero-sets a raw sample, wraps it with the given cell spacing and
 * delegates to Process.
 */
#region

using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.PressurePad;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Math;
using TelnoRen.Common.Units;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using UnitsNet.NumberExtensions.NumberToForce;

#endregion

namespace TelnoRen.Model.Analysis.Pressure
{
    /// <summary>
    /// A simple pressure pad data processor. The rows and columns are assumed to stay constant through all the samples. The processing steps being done on the data are:
    /// 1. Zero set
    /// 2. Removal of insensitive areas
    /// 3. Threshold check
    /// 4. Noise reduction
    /// 5. Mirroring, flipping and rotation
    /// Samples whose dimensions don't match the rows and columns of the pressure pad layout are discarded
    /// </summary>
    public sealed class PressureDataProcessor
    {
        private readonly PressurePadVersion _pressurePadVersion;
        private readonly IPressurePadLayout _layout;
        private readonly AreaNoiseFilter2D? _areaNoiseFilter2D;
        private readonly PressureSampleThresholdFilter? _thresholdFilter;
        /// <summary>
        /// An int rather than a bool so Interlocked.Exchange can guarantee that only one thread
        /// logs the size-mismatch warning.
        /// </summary>
        private int _hasReportedFrameSizeMismatch;

        public PressureDataProcessor(PressureFilterConfig filterConfig,
            PressurePadVersion pressurePadVersion,
            IPressurePadLayout layout)
        {
            _pressurePadVersion = pressurePadVersion;
            _layout = layout;
            FilterConfig = filterConfig;

            // Built before the early return below, so the zero-set step depends only on
            // ZeroSetFilter.
            if (filterConfig.ZeroSetFilter != BaselineConfig.None)
            {
                ZeroSetProcessor = new PressureZeroSetProcessor(filterConfig.ZeroSetFilter);
            }

            // With no configuration, the noise and threshold filters stay null. Process then
            // copies data unfiltered and treats every sample as above threshold.
            if (filterConfig == PressureFilterConfig.None)
            {
                return;
            }

            var cell = layout.CellSpacing;

            // The product of the two spacings gives the area of one cell, used by the threshold
            // filter to turn per-cell pressure into force.
            var cellArea = cell.X * cell.Y;

            // Only the area noise filter type with parameters present creates a filter. Any other
            // noise configuration leaves it null, which means a plain copy.
            if (filterConfig.NoiseFilter is
                {
                    FilterType: PressureNoiseFilterTypeEnum.AreaNoiseFilter2D,
                    FilterParameters: not null
                } noiseFilter)
            {
                var filterParams = new AreaNoiseFilter2DParameters(filterConfig.NoiseFilter.FilterParameters!);
                var cellSize = new SizeF((float)cell.X.Meters,
                    (float)cell.Y.Meters);
                _areaNoiseFilter2D = new AreaNoiseFilter2D(cellSize,
                    filterParams);
            }

            // Unknown threshold filter types throw, so an unsupported configuration fails at
            // construction rather than per frame.
            switch (filterConfig.ThresholdFilter.FilterType)
            {
                case PressureThresholdFilterTypeEnum.NoFilter:
                {
                    break;
                }
                case PressureThresholdFilterTypeEnum.PressureThreshold:
                {
                    _thresholdFilter = new PressureSampleThresholdFilter(filterConfig.ThresholdFilter.Threshold.KilogramsForce(),
                        cellArea);
                    break;
                }

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public PressureFilterConfig FilterConfig { get; }

        public PressureZeroSetProcessor? ZeroSetProcessor { get; }

        /// <summary>
        /// Checks whether raw frame dimensions can be processed for a version. Without an
        /// insensitive area, the dimensions must match exactly. Otherwise there must be at least
        /// the layout's rows, and the columns must reach past the last sensitive column of the last
        /// pad. For example, a dual pad with sensitive end 45 and 48 layout columns gives 45 + 48 =
        /// 93, so at least 94 columns are needed.
        /// </summary>
        public static bool FitsFrameSize(PressurePadVersion pressurePadVersion,
            IPressurePadLayout layout,
            int rows,
            int columns)
        {
            if (pressurePadVersion is not IPressurePadVersionWithInsensitiveArea withInsensitiveArea)
            {
                return rows == layout.Rows && columns == layout.Columns;
            }

            var numberOfPads = pressurePadVersion is IDualPressurePadVersion ? 2 : 1;
            var lastSensitiveColumn = withInsensitiveArea.SensitiveAreaColumns.end + (layout.Columns * (numberOfPads - 1));
            return rows >= layout.Rows && columns > lastSensitiveColumn;
        }

        public PressureSample? Process(PressureSample sample,
            bool rotate180,
            bool deviceFlip,
            bool deviceMirror)
        {
            var zeroSetSample = ZeroSetProcessor?.ApplyZeroSet(sample) ?? sample;
            // For versions with an insensitive area, this returns a new layout-sized array.
            // Otherwise the original array is used as the source.
            var src = SanitizePressureData(zeroSetSample.Data)!;
            var dst = new int[src.GetLength(0), src.GetLength(1)];

            // Samples without a unit skip the threshold check and count as above threshold, as do
            // samples when no threshold filter is configured.
            var isAboveThreshold = true;
            if (zeroSetSample.Unit != null)
                isAboveThreshold = _thresholdFilter?.CheckSampleAboveThreshold(src, zeroSetSample) ?? true;

            // Below threshold, dst stays all zeros, so the frame is returned with zero data rather
            // than dropped.
            if (isAboveThreshold)
            {
                // Apply the filter to the pressure data, if present. If not we just copy the data
                CopyAndFilter(src, dst);
                PressureSamplesExtensions.FlipMirrorRotate(dst, deviceMirror, deviceFlip, rotate180);
            }

            var result = new PressureSample(dst, zeroSetSample.CellSpacing, zeroSetSample.Unit, zeroSetSample.Scale, zeroSetSample.Time);

            // Sanitised frames already have layout dimensions. Frames from other versions pass
            // only if their raw size equals the layout.
            if (result.Rows == _layout.Rows && result.Columns == _layout.Columns)
                return result;
            
            if (Interlocked.Exchange(ref _hasReportedFrameSizeMismatch, 1) == 0)
            {
                Log.Model.Warn($"Mismatch between dimensions of pressure data ({result.Rows}x{result.Columns}) in take and the pressure pad version {_pressurePadVersion.Version}" +
                               $", which expected dimensions {_layout.Rows}x{_layout.Columns}. Pressure data will be set to null.");
            }

            return null;
        }

        public PressureSample? ProcessRaw(
            RawPressureSample rawSample,
            MelraLin.MotionCatalyst.DomainModel.Types.Length2d cellSpacing,
            bool rotate180,
            bool deviceFlip,
            bool deviceMirror)
        {
            var zeroSetSample = ZeroSetProcessor?.ApplyZeroSet(rawSample) ?? rawSample;
            // A null from zero-setting a raw sample yields no processed sample.
            if (zeroSetSample is null)
            {
                return null;
            }

            var sample = new PressureSample(zeroSetSample, cellSpacing);
            return Process(sample, rotate180, deviceFlip, deviceMirror);
        }

        /// <summary>
        /// Parameters within 0.001 of zero count as off. In that case the noise filter is skipped
        /// and the data is copied instead.
        /// </summary>
        private static bool AllParametersNearZero(double[] parameters)
        {
            for (var i = 0; i < parameters.Length; i++)
            {
                if (System.Math.Abs(parameters[i]) >= 0.001)
                {
                    return false;
                }
            }

            return true;
        }

        private void CopyAndFilter(int[,] src, int[,] dst)
        {
            ArgumentNullException.ThrowIfNull(src);
            ArgumentNullException.ThrowIfNull(dst);

            // BlockCopy counts bytes, so the length is elements times four; for example, a 48×48
            // frame is 2304 ints, or 9216 bytes. dst is created with src's dimensions, so the
            // sizes match.
            if (_areaNoiseFilter2D is null || AllParametersNearZero(_areaNoiseFilter2D.Parameters))
            {
                Buffer.BlockCopy(src,
                    0,
                    dst,
                    0,
                    src.Length * sizeof(int));
            }
            else
            {
                _areaNoiseFilter2D.FilterNoise(src,
                    dst);
            }
        }

        private int[,] SanitizePressureData(int[,]? data)
        {
            if (_pressurePadVersion is not IPressurePadVersionWithInsensitiveArea insensitiveArea)
            {
                return data!;
            }

            var newData = new int[_layout.Rows, _layout.Columns];
            // Offset equals layout columns minus the width of the sensitive range. Each pad's
            // source columns start at padIndex × layout columns. Example, one pad: a sensitive
            // range of 2..45 copies source columns 2..45 into target columns 0..43.
            var insensitiveOffset = _layout.Columns - ((insensitiveArea.SensitiveAreaColumns.end - insensitiveArea.SensitiveAreaColumns.start) + 1);
            var padCount = _pressurePadVersion is IDualPressurePadVersion ? 2 : 1;
            try
            {
                for (var padIndex = 0; padIndex < padCount; padIndex++)
                {
                    var iPadOffset = padIndex * insensitiveOffset;
                    for (var row = 0; row < _layout.Rows; row++)
                    {
                        for (var column = insensitiveArea.SensitiveAreaColumns.start; column <= insensitiveArea.SensitiveAreaColumns.end; column++)
                        {
                            var dataColumn = column + (_layout.Columns * padIndex);
                            var targetColumn = column - insensitiveArea.SensitiveAreaColumns.start + iPadOffset;
                            newData[row, targetColumn] = data![row, dataColumn];
                        }
                    }
                }
            }
            catch (IndexOutOfRangeException ex)
            {
                Log.Model.Error(ex, $"Failed to sanitize pressure data. Unexpected number of source data rows {data?.GetLength(0)} or columns {data?.GetLength(1)} for version: {_pressurePadVersion}");
                throw;
            }

            return newData;
        }
    }
}
