/*
 * Draws one pressure pad frame as a grid of grayscale rectangles inside a single DrawingVisual.
 * Each pad cell's real-world bounds are scaled to pixels in proportion to the force plate
 * dimensions and the element's actual size. PrepareLive or PreparePlayback must run first, because
 * they set the mode, the plate version and the row and column layout that DrawSample checks every
 * sample against. In live mode each sample is turned into cells and colored against its own value
 * range. In playback mode every sample of the take is turned into cells up front, and one range is
 * used for the whole take. A size change recomputes the cell pixel rects, patches the cells
 * already built, and redraws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Common.Units;
using TelnoRen.Model;
using TelnoRen.Model.DataComputation.DataViews;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.SystemSettings;
using TelnoRen.Services.Logging;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
    public class PressureDataVisualHost : FrameworkElement
    {
        /// <summary>
        /// Holds the drawn visuals and is exposed to WPF through VisualChildrenCount and
        /// GetVisualChild. After a successful Redraw it contains exactly one DrawingVisual.
        /// </summary>
        private readonly VisualCollection _children;
        private readonly SolidColorBrush _gridLineBrush;

        /// <summary>
        /// Gray brushes indexed by shade: index 0 is black and the last index is the brightest
        /// gray.
        /// </summary>
        private readonly List<Brush> _grayscalePalette;

        /// <summary>
        /// Rows, columns and force plate dimensions of the current layout. SetLayout compares
        /// against these to skip recomputing, and DrawSample rejects samples whose rows or columns
        /// differ.
        /// </summary>
        private int _currentColumnCount;   // columns
        private int _currentRowCount;      // rows
        private SIDistance2D _currentFpDimensions;

        /// <summary>
        /// Pixel rectangle of each pad cell, indexed [row, column]. It is null when the element has
        /// no size, no plate version is set, the layout is 0 by 0, or the counts don't match the
        /// pad specs.
        /// </summary>
        private Rect[,] _cellPixelBounds;

        private bool _isPPDimensionsOK;

        /// <summary>
        /// Nonzero pressure range used to map values to gray shades. All three are 0 when no
        /// nonzero value was found.
        /// </summary>
        private int _pressureRangeMin = 0;
        private int _pressureRangeMid = 0;
        private int _pressureRangeMax = 0;

        private MotionPlateVersion _currentMP;

        /// <summary>
        /// Playback cells for every sample of the take, keyed by the sample object that DrawSample
        /// later receives.
        /// </summary>
        private readonly Dictionary<IPressureSample, List<SampleCell>> _cachedPlaybackData = new Dictionary<IPressureSample, List<SampleCell>>();
        /// <summary>
        /// Cells drawn by Redraw. Null means nothing is drawn.
        /// </summary>
        private List<SampleCell> _currentlyShownValues = null;

        private DataBoxPresentationMode _mode;

        public PressureDataVisualHost()
        {
            // Frozen brushes can be shared and are not modified again after
            // OptimizeBrushRendering.
            _gridLineBrush = new SolidColorBrush(Color.FromArgb(25, 255, 255, 255));
            OptimizeBrushRendering(_gridLineBrush);

            _children = new VisualCollection(this);

            SizeChanged += (sender, e) => HandleSizeChanged();

            _grayscalePalette = new List<Brush>();
            // The bound stays below 255 so the byte counter never wraps. This gives 255 shades,
            // from 0 to 254.
            for (byte i = 0; i < 255; i++)
            {
                _grayscalePalette.Add(new SolidColorBrush(Color.FromRgb(i, i, i)));
            }

            foreach (var brush in _grayscalePalette)
            {
                OptimizeBrushRendering(brush);
            }
        }

        private static Point PositionToPixels(SIDistance2D fpPos, SIDistance2D fpDimensions, FrameworkElement parent)
        {
            return new Point(WidthToPixels(fpPos.X, fpDimensions, parent), LengthToPixels(fpPos.Y, fpDimensions, parent));
        }

        private static double WidthToPixels(SIDistance width, SIDistance2D fpDimensions, FrameworkElement parent)
        {
            // Scales by the share of plate width. Example: on a 0.5 m wide plate, 0.1 m at an
            // ActualWidth of 400 gives 400 × 0.2 = 80 pixels. The Y axis maps to height in the
            // same way.
            return parent.ActualWidth * (width.Meters / fpDimensions.X.Meters);
        }

        private static double LengthToPixels(SIDistance length, SIDistance2D fpDimensions, FrameworkElement parent)
        {
            return parent.ActualHeight * (length.Meters / fpDimensions.Y.Meters);
        }

        private static void OptimizeBrushRendering(Brush brush)
        {
            RenderOptions.SetCachingHint(brush, CachingHint.Cache);
            brush.Freeze();
        }

        /// <summary>
        /// Computes one color range for a whole playback take from the raw data of every sample, so
        /// shades stay comparable from frame to frame.
        /// </summary>
        private void SetPressureDataColorRange(PressurePadView ppData)
        {
            if (ppData == null)
            {
                // Nothing to do here...
                return;
            }

            // First, lets extract the data slices from the samples.
            IEnumerable<int[,]> sampleDatasets = ppData.Samples.Select(i => i.RawData.Data);

            // Now we will find the minimum non-zero value and the maximum pressure value for this set of data, and set the relavant level to the threshold below which we don't show anything.
            int maxValue = Int32.MinValue;
            int minValue = Int32.MaxValue;
            foreach (var dataSet in sampleDatasets)
            {
                int[,] dataSetSample = dataSet;

                int rowUB = dataSetSample.GetUpperBound(0);
                int colUB = dataSetSample.GetUpperBound(1);

                for (int i = dataSetSample.GetLowerBound(0); i <= rowUB; ++i)
                {
                    for (int j = dataSetSample.GetLowerBound(1); j <= colUB; ++j)
                    {
                        int val = dataSetSample[i, j];
                        // Anything we haven't touched, or had nobody on is a 0, so we want to ignore those.
                        if (val == 0)
                        {
                            continue;
                        }

                        minValue = Math.Min(minValue, val);
                        maxValue = Math.Max(maxValue, val);
                    }
                }
            }

            // If every value was 0, min and max still hold their start values, and the overload
            // below resets the range to zeros.
            SetPressureDataColorRange(minValue, maxValue);
        }

        /// <summary>
        /// Same scan as above over a flat sequence of values. Zeros are skipped, so cells with no
        /// load do not pull the minimum down.
        /// </summary>
        private void SetPressureDataColorRange(IEnumerable<int> values)
        {
            // Now we will find the minimum non-zero value and the maximum pressure value for this set of data, and set the relavant level to the threshold below which we don't show anything.
            int maxValue = Int32.MinValue;
            int minValue = Int32.MaxValue;
            foreach (var val in values)
            {
                // Anything we haven't touched, or had nobody on is a 0, so we want to ignore those.
                if (val == 0)
                {
                    continue;
                }
                
                minValue = Math.Min(minValue, val);
                maxValue = Math.Max(maxValue, val);
            }

            SetPressureDataColorRange(minValue, maxValue);
        }

        private void SetPressureDataColorRange(int min, int max)
        {
            // Untouched sentinels mean no nonzero value was seen. The range is then zeroed, and
            // Redraw maps every cell to index 0.
            if (min == Int32.MaxValue || max == Int32.MinValue || min > max)
            {
                _pressureRangeMin = 0;
                _pressureRangeMid = 0;
                _pressureRangeMax = 0;
            }
            else
            {
                _pressureRangeMin = min;
                // The midpoint is halfway between min and max. For example, 800 and 1800 give
                // 1300.
                _pressureRangeMid = Convert.ToInt32(MathHelper.Lerp(min, max, 0.5));
                _pressureRangeMax = max;
            }

            Log.Info("Setting pressure data color range ({0}, {1}, {2}).", _pressureRangeMin, _pressureRangeMid, _pressureRangeMax);
        }

        private void SetPressureDataColorRange(IEnumerable<SampleCell> cachedSampleCells)
        {
            var values = cachedSampleCells.Select(s => s.Value);
            SetPressureDataColorRange(values);
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return _children.Count;
            }
        }

        /// <summary>
        /// Any index outside the children list throws ArgumentOutOfRangeException.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= _children.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            return _children[index];
        }

        /// <summary>
        /// The layout comes from the pad specs of the live plate. The fixed 800 to 1800 range only
        /// holds until the first live sample, because DrawLiveSample recomputes the range from each
        /// sample.
        /// </summary>
        public void PrepareLive(MotionPlateVersion liveMP)
        {
            _mode = DataBoxPresentationMode.Live;
            _currentlyShownValues = null;

            _currentMP = liveMP;
            PressurePadVersion ppSpecs = liveMP.PressurePad;
            SetLayout(ppSpecs.Rows, ppSpecs.Columns, liveMP);

            SetPressureDataColorRange(800, 1800);
        }

        public void PreparePlayback(MotionPlateVersion takeMP, PressurePadView ppData)
        {
            // The mode must be set before CachePlaybackData runs, because that method returns
            // early unless the mode is Playback. It also reads _currentMP, which is set just
            // before it.
            _mode = DataBoxPresentationMode.Playback;
            _currentlyShownValues = null;

            if (ppData != null)
            {
                _currentMP = takeMP;
                CachePlaybackData(ppData);
                SetLayout(ppData.Rows, ppData.Columns, takeMP);
                SetPressureDataColorRange(ppData);
            }
            else
            {
                // With no take data the layout becomes 0 by 0. The pixel bounds are dropped, and
                // only a sample with zero rows and columns passes the check in DrawSample.
                SetLayout(0, 0, takeMP);
            }
        }

        public void DrawSample(IPressureSample pressureSample)
        {
            // If the raw sample isn't there, or the number of rows/columns isn't the same as it was the last time we got some
            // pressure data, then we might as well bow out of the current rendering loop and schedule another, avoiding making
            // the cached playback data that belongs to the old layout flip back and forth in between the old and new layout.
            if (pressureSample == null || pressureSample.Rows != _currentRowCount || pressureSample.Columns != _currentColumnCount)
            {
                // Clear removes the drawn visual but keeps _currentlyShownValues, so a later
                // Redraw, for example after a resize, can show the previous cells again.
                Clear();
                return;
            }

            if (_mode == DataBoxPresentationMode.Playback)
            {
                DrawCachedPlaybackSample(pressureSample);
            }
            else if (_mode == DataBoxPresentationMode.Live)
            {
                DrawLiveSample(pressureSample);
            }
        }

        /// <summary>
        /// Rebuilds the cells and the color range from this one sample, so contrast is stretched to
        /// each live frame on its own.
        /// </summary>
        private void DrawLiveSample(IPressureSample pressureSample)
        {
            _currentlyShownValues = CreateCachedCellValues(pressureSample, _currentMP, this);
            SetPressureDataColorRange(_currentlyShownValues);
            Redraw();
        }

        private void DrawCachedPlaybackSample(IPressureSample pressureSample)
        {
            // A sample that is not in the take's cache is shown as blank rather than drawn from
            // other data.
            if (_cachedPlaybackData == null || !_cachedPlaybackData.ContainsKey(pressureSample))
            {
                _currentlyShownValues = null;
                Clear();
                return;
            }

            _currentlyShownValues = _cachedPlaybackData[pressureSample];
            Redraw();
        }

        private void CachePlaybackData(PressurePadView ppData)
        {
            if (_mode != DataBoxPresentationMode.Playback)
            {
                return;
            }

            // The old take's cells are discarded so the dictionary only holds samples of the
            // current take.
            _cachedPlaybackData.Clear();

            // Samples here are stance infos
            foreach (IStanceInfo s in ppData.Samples)
            {
                IPressureSample sample = s.RawData;
                List<SampleCell> cachedCellValues = CreateCachedCellValues(sample, _currentMP, this);

                _cachedPlaybackData[sample] = cachedCellValues;
            }
        }

        /// <summary>
        /// Builds a cell only for nonzero values, so zero-pressure cells are never drawn and stay
        /// transparent. Pixel bounds use the parent's current size, and SizeChanged refreshes them
        /// later through ResizeCachedData.
        /// </summary>
        private static List<SampleCell> CreateCachedCellValues(IPressureSample sample, MotionPlateVersion mp, FrameworkElement parent)
        {
            PressurePadVersion ppSpecs = mp.PressurePad;
            SIDistance2D fpDims = mp.ForcePlate.Dimensions;

            List<SampleCell> retVal = new List<SampleCell>();

            for (int i = 0; i <= sample.Data.GetUpperBound(0); ++i)
            {
                for (int j = 0; j <= sample.Data.GetUpperBound(1); ++j)
                {
                    int val = sample.Data[i, j];

                    if (val == 0)
                    {
                        continue;
                    }

                    SIRectangle bounds = ppSpecs.GetCellBounds(i, j);

                    SampleCell cell = new SampleCell
                        {
                            Row = i,
                            Col = j,
                            RealBounds = bounds,
                            PixelBounds = BoundsToPixelRect(bounds, fpDims, parent),
                            Value = val
                        };

                    retVal.Add(cell);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Only playback keeps a cache to patch. If the new pixel grid could not be computed, the
        /// cells keep their old rects.
        /// </summary>
        private void ResizeCachedData(IEnumerable<List<SampleCell>> playbackData, Rect[,] cellPixelBounds)
        {
            if (_mode != DataBoxPresentationMode.Playback || playbackData == null || cellPixelBounds == null)
            {
                return;
            }

            foreach (var sample in playbackData)
            {
                ResizeCachedData(sample, cellPixelBounds);
            }
        }

        private static void ResizeCachedData(List<SampleCell> cachedSample, Rect[,] cellPixelBounds)
        {
            if (cachedSample == null || cellPixelBounds == null)
            {
                return;
            }

            // Each cell's pixel rect is replaced by the precomputed rect at its row and column,
            // and the cell is written back into its list slot.
            for (int i = 0; i < cachedSample.Count; ++i)
            {
                SampleCell cell = cachedSample[i];
                cell.PixelBounds = cellPixelBounds[cell.Row, cell.Col];
                cachedSample[i] = cell;
            }
        }

        private static Rect BoundsToPixelRect(SIRectangle rect, SIDistance2D fpDimensions, FrameworkElement parent)
        {
            Point tl = PositionToPixels(rect.TopLeft, fpDimensions, parent);
            Point br = PositionToPixels(rect.BottomRight, fpDimensions, parent);
            // The Rect is built from the two corner points and encloses both of them.
            Rect pixelBounds = new Rect(tl, br);
            return pixelBounds;
        }

        private void SetLayout(int rows, int cols, MotionPlateVersion mp)
        {
            // The dimensions are compared by reference, so a new dimensions object forces a
            // recompute even if its values are equal.
            if (_currentColumnCount == cols && _currentRowCount == rows && ReferenceEquals(_currentFpDimensions, mp.ForcePlate.Dimensions))
            {
                return;
            }

            _currentMP = mp;
            _currentRowCount = rows;
            _currentColumnCount = cols;
            _currentFpDimensions = mp.ForcePlate.Dimensions;

            // Now recalculate the cell-to-pixel mappings...
            if (rows == 0 || cols == 0)
            {
                _cellPixelBounds = null;
                return;
            }

            _cellPixelBounds = CalcCellPixelBounds();
        }

        private bool IsDimensionsOK
        {
            get
            {
                return _cellPixelBounds != null;
            }
        }

        private void HandleSizeChanged()
        {
            // Recomputed on every resize because the pixel mapping depends on ActualWidth and
            // ActualHeight.
            _cellPixelBounds = CalcCellPixelBounds();

            if (_mode == DataBoxPresentationMode.Playback)
            {
                ResizeCachedData(_cachedPlaybackData.Values, _cellPixelBounds);
            }
            else if (_mode == DataBoxPresentationMode.Live)
            {
                // In live mode only the current frame's cells exist, so only they are patched. The
                // next live sample rebuilds them anyway.
                ResizeCachedData(_currentlyShownValues, _cellPixelBounds);
            }

            Redraw();
        }

        private Rect[,] CalcCellPixelBounds()
        {
            return CalcCellPixelBounds(_currentRowCount, _currentColumnCount, _currentMP, this);
        }

        private static Rect[,] CalcCellPixelBounds(int rows, int cols, MotionPlateVersion mp, FrameworkElement container)
        {
            // Before layout the size is 0, so no grid can be computed. It is retried on the next
            // SizeChanged.
            if (container.ActualWidth == 0 || container.ActualHeight == 0 || mp == null)
            {
                return null;
            }

            PressurePadVersion ppSpecs = mp.PressurePad;
            SIDistance2D fpDims = mp.ForcePlate.Dimensions;

            bool dimensionsOk = CheckDimensions(ppSpecs, rows, cols);
            if (!dimensionsOk)
            {
                return null;
            }

            Rect[,] cellPixelBounds = new Rect[rows, cols];

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    SIRectangle realBounds = ppSpecs.GetCellBounds(i, j);
                    cellPixelBounds[i, j] = BoundsToPixelRect(realBounds, fpDims, container);
                }
            }

            return cellPixelBounds;
        }

        private static bool CheckDimensions(PressurePadVersion ppSpecs, int rows, int cols)
        {
            // Rows or columns that differ from the pad specs would index cells the specs do not
            // define, so the mismatch is logged and no grid is produced.
            if (rows != ppSpecs.Rows || cols != ppSpecs.Columns)
            {
                Log.Error("Mismatch between pressure pad dimensions {0}x{1} in COGBox and take/live {2}x{3}. This is a bug and should not happen. COG will not render anything for this take (or while in live) to avoid exceptions.", rows, cols, ppSpecs.Rows, ppSpecs.Columns);
                return false;
            }

            return true;
        }

        private void Clear()
        {
            _children.Clear();
        }

        private bool IsDataReady
        {
            get
            {
                return _currentlyShownValues != null;
            }
        }

        /// <summary>
        /// Replaces any previous visual with one DrawingVisual that holds a rectangle for each
        /// current cell.
        /// </summary>
        private void Redraw()
        {
            try
            {
                _children.Clear();

                if (!IsDataReady)
                {
                    return;
                }

                // Pressure Data
                int idxMax = _grayscalePalette.Count - 1;
                int presRange = _pressureRangeMax - _pressureRangeMin;
                // Maps the range linearly onto palette indexes 0 to idxMax. Example: a range of
                // 800 to 1800 with idxMax 254 gives a scale of 0.254, so a value of 1300 gives 500
                // × 0.254 = 127, a middle gray. A zero range gives a scale of 0, so every cell is
                // black.
                double mapScale = presRange > 0 ? idxMax / (double)presRange : 0;

                DrawingVisual v = new DrawingVisual();
                // Disposing the DrawingContext ends the drawing, so the visual is only added after
                // all rectangles are recorded.
                using (DrawingContext dc = v.RenderOpen())
                {
                    foreach (var cell in _currentlyShownValues)
                    {
                        int scaledVal = cell.Value - _pressureRangeMin;
                        // Convert rounds the product to the nearest integer. Values outside the
                        // range give indexes below 0 or above idxMax, which the next line clamps
                        // to black or the brightest shade.
                        int paletteIdx = Convert.ToInt16(scaledVal * mapScale);
                        paletteIdx = Math.Max(0, Math.Min(_grayscalePalette.Count - 1, paletteIdx));

                        Brush b = _grayscalePalette[paletteIdx];

                        dc.DrawRectangle(b, null, cell.PixelBounds);
                    }
                }

                _children.Add(v);
            }
            catch (Exception ex)
            {
                // Any failure is logged and the children are cleared, so no partial frame is left
                // on screen.
                Log.Error("PressureDataVisualHost.Redraw(): " + ex);
                _children.Clear();
                return;
            }
        }
    }
}
