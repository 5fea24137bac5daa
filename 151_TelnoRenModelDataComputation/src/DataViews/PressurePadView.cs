using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using TelnoRen.Collect.PressurePad;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.Model.Common;
using TelnoRen.Model.DataComputation.Stance;
using TelnoRen.Model.Interfaces;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.LinqStatistics;
using TelnoRen.Utilities.Math;

namespace TelnoRen.Model.DataComputation.DataViews
{
    /// <summary>
    /// A collection of time-ordered pressure samples.
    /// </summary>
    public class PressurePadView
    {
        /// <summary>
        /// Raised on every BaseStance assignment, including null and the same value.
        /// </summary>
        public event Action<IStanceInfo> StanceChanged;
        IStanceInfo _baseStance;

        public List<IStanceInfo> Samples;

        public int Rows { get; private set; }
        public int Columns { get; private set; }
        public SIDistance2D CellSpacing { get; private set; }

        public IStanceInfo BaseStance
        {
            get { return _baseStance; }

            set
            {
                _baseStance = value;
                var handler = StanceChanged;
                if (handler != null) handler(value);
            }
        }

        static readonly object SyncRoot = new object();

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Reviewed. Suppression is OK here.")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Reviewed. Suppression is OK here.")]
        public static PressurePadView Create(IPressureData ppData, MotionPlateVersion mpSpecs)
        {
            try
            {
                if (ppData == null || ppData.Samples.Count == 0)
                {
                    return null;
                }

                var cellSpacing = ppData.Samples.First().CellSpacing;
                var processor = new PressureDataProcessor(ppData.FilterType, ppData.FilterParameters, cellSpacing);

                // First, apply the filtering.
                var filtered = from sample in ppData.Samples
                               select processor.Process(sample);

                var numRows = ppData.Rows;
                var numCols = ppData.Columns;

                if (numRows != mpSpecs.PressurePad.Rows || numCols != mpSpecs.PressurePad.Columns)
                {
                    Log.Model.ErrorFormat("Mismatch between dimensions of pressure data ({0}x{1}) in take and the current motion plate version {2}, which expected dimensions {3}x{4}. Pressure data will be set to null.", 
                        numRows, 
                        numCols, 
                        MotionPlateSpecifications.GetVersionNumber(mpSpecs), 
                        mpSpecs.PressurePad.Rows, 
                        mpSpecs.PressurePad.Columns);
                    // A dimension mismatch returns null, unlike an exception, which returns an
                    // empty view.
                    return null; // there would be something seriously wrong with the take, a major bug that could mess up all data, so we're just going to abort, losing the numbers ONLY in this data.
                }

                // now we'll need to compute the foot prints for all data before we could use PP for anything
                IStanceInfo stance = null;
                var samples = new List<IStanceInfo>();

                // Samples are processed in order because each footprint build takes the
                // accumulated islands of the previous stance; the filter query runs lazily here.
                foreach (var sample in filtered)
                {
                    var prevStance = stance != null ? stance.AccumulatedFootprintIslands : null;
                    stance = AccumulatedFootPrintMaker.Create(sample, mpSpecs, prevStance);
                    samples.Add(stance); // must process all samples
                }

                // The base stance is the valid sample nearest to 2000 ms into the take.
                var t1t2Max = TimeSpan.FromMilliseconds(2000);
                var baseStance = FindTimeSample(t1t2Max, samples, true);

                return new PressurePadView
                {
                    Rows = numRows,
                    Columns = numCols,
                    Samples = samples,
                    BaseStance = baseStance,
                    CellSpacing = cellSpacing
                };
            }
            catch (Exception ex)
            {
                // Any failure yields an empty view with no samples, not null.
                Log.Model.Error("Could not create pressure pad view. " + ex.ToString());
                return CreateEmpty();
            }
        }

        // find peak T2 pressure position of the target stance, that is right before the foot rolls off the plate,
        // and this position can be checked when the stance rolls into the MP plate, which would just use samples nearby the Y.
        static double GetT2(List<double> ppValues, double t1)
        {
            if (ppValues.Count == 0)
            {
                return 0;
            }

            // Only values above t1 count; if none remain the statistics run on an empty list.
            var t2ish = ppValues.Where(val => val > t1).ToList(); // don't use avg between when data ends and t1.
            var stats = new DescriptiveStatistics(t2ish);
            stats.Analyze();
            var t2 = stats.Result.ThirdQuartile;
            return t2;
        }

        static double GetT1(List<double> unsortedValues)
        {
            if (unsortedValues.Count == 0)
            {
                return 0;
            }

            var stats = new DescriptiveStatistics(unsortedValues);
            stats.Analyze();
            // Look at the distribution of the pressure values per frame and find the bucket holding the most values.
            // The middle of that bucket is B, and T1 lies 5% of the way from B toward the max.

            var largestBucket = GetLargestBucket(unsortedValues, 100);
            var B = (largestBucket.Max + largestBucket.Min) / 2.0;
            // T1 lies 5% of the way from B to the max, e.g. B 10 and max 110 give 15.
            var t1 = MathUtils.Lerp(B, stats.Result.Max, 0.05);
            return t1;
        }

        /// <summary>
        /// number of data points within the specified range / total number of data points
        /// </summary>
        static double FractionWithinRange(List<double> data, double rangeStart, double rangeEnd)
        {
            var numWithinRange = data.Where(val => val >= rangeStart && val <= rangeEnd).Count();
            // An empty list gives 0/0, which is NaN.
            return ((double)numWithinRange / (double)data.Count);
        }

        static Range GetLargestBucket(List<double> unsortedData, int bucketCount)
        { // NOTE: all buckets will be inclusive, that is, 39.5 will be with the lower bucket, 40.5 is min of higher bucket.
            var min = unsortedData.Min();
            var max = unsortedData.Max();

            var range = unsortedData.Range();
            var increment = range / (double)bucketCount;

            double greatestPercentOfData = 0;

            Range largestBucket = new Range();
            var currentRange = new Range();

            // All-equal or empty-range data returns a default range of 0 to 0.
            if (!(increment > 0))
            {
                return largestBucket;
            }

            currentRange.Min = min; // reset data

            // Each bucket spans increment minus 1, so this boundary scheme assumes values spaced
            // about 1 apart.
            while (currentRange.Min <= max - (increment - 1))
            {
                currentRange.Max = currentRange.Min + increment - 1;
                var percentWithinRange = FractionWithinRange(unsortedData, currentRange.Min, currentRange.Max);

                // Strictly greater, so on a tie the lowest bucket wins.
                if (percentWithinRange > greatestPercentOfData)
                {
                    greatestPercentOfData = percentWithinRange;
                    largestBucket = new Range(currentRange.Min, currentRange.Max);
                }

                currentRange.Min += increment;
            }

            return largestBucket;
        }


        /// <summary>
        /// Creates an instance of the class that represents empty (non-existent) pressure data.
        /// </summary>
        /// <returns>A new instance of the class.</returns>
        public static PressurePadView CreateEmpty()
        {
            return new PressurePadView();
        }

        static IPressureSample CloneSample(IPressureSample sample)
        {
            var data = new int[sample.Rows, sample.Columns];
            var cellSpacing = new SIDistance2D(sample.CellSpacing.X, sample.CellSpacing.Y);
            var frame = new PressureSample(data, cellSpacing, TimeSpan.Zero);

            for (var r = 0; r < sample.Rows; r++)
            {
                for (var c = 0; c < sample.Columns; c++)
                {
                    frame.Data[r, c] = sample.Data[r, c];
                }
            }
            
            return frame;
        }

        public static IStanceInfo FindTimeSample(TimeSpan time, List<IStanceInfo> samples, bool onlyValidStances)
        {
            if (samples.Count == 0)
            {
                return null;
            }

            // Only samples within 5000 ms of the target can be chosen; later diffs are truncated
            // to whole milliseconds.
            var shortestTimeDiff = 5000;
            IStanceInfo tBase = null;

            foreach (var sample in samples)
            {
                if (sample == null || sample.Frame == null)
                {
                    continue;
                }

                var t = sample.Frame.TimeStamp.TotalMilliseconds;
                var timeDiff = Math.Abs(t - time.TotalMilliseconds);

                // An exact tie keeps the earlier sample.
                if (timeDiff < shortestTimeDiff && (!onlyValidStances || sample.IsValid))
                {
                    shortestTimeDiff = Convert.ToInt32(timeDiff);
                    tBase = sample;
                    
                }
            }

            if (tBase == null)
            {
                Log.Model.Warn("No valid stance could be found for this take. Either not a valid golf swing or foot analysis failed for the entire take.");
            }

            return tBase;
        }

        public void SetStance(TimeSpan targetTime)
        {
            BaseStance = FindTimeSample(targetTime, Samples, true);
        }
    }
}
