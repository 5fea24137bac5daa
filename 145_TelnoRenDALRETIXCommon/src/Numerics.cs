using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TelnoRen.Common;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.Services.Logging;
using MelraLin.Utils.Types;
using Point = System.Windows.Point;
using TimeInterval = TelnoRen.Common.TimeInterval;

namespace TelnoRen.DALRETIX.Common
{
#region Public Framework Objects
    /// <summary>
    /// Common numerical analysis methods
    /// </summary>
    public static class Numerics
    {
        #region Public Analysis Functions

        /// <summary>
        /// Finds first positive peak at least as long as minDuration and no longer than maxDuration in data
        /// </summary>
        /// <param name="data">List of analysis information to search for positive peak</param>
        /// <param name="minDuration">minimum length of positive peak</param>
        /// <param name="maxDuration">maximum length of positive peak</param>
        /// <param name="minAmplitude">minimum amplitude of positive peak</param>
        /// <param name="maxAmplitude">maximum amplitude of positive peak</param>
        /// <returns>first AnalyzeInformation containing positive peak data if found, else null</returns>
        public static AnalyzeInfo1D FindFirstPositivePeak(IList<AnalyzeInfo1D> data, TimeSpan minDuration, TimeSpan maxDuration, double minAmplitude, double maxAmplitude)
        {
            if (data == null || data.Count == 0)
                throw new ArgumentException("Can't be null or empty.", "data");
            TimeSpan start = data[0].Time;
            // If no local top exists at all this is null, and no positive peak is reported.
            AnalyzeInfo1D peakTop = FindLocalTopAfter(data, start);
            if (peakTop == null)
                return null;

            // Each failed candidate moves the search to the next local top strictly after it, so
            // the loop always ends: either a top qualifies or FindLocalTopAfter runs out of data
            // and returns null.
            while (PositivePeakIsValid(data, peakTop, minDuration, maxDuration, minAmplitude, maxAmplitude) == false)
            {
                AnalyzeInfo1D nextTop = FindLocalTopAfter(data, peakTop.Time);
                if (nextTop == null)
                    return null;

                peakTop = nextTop;
            }

            return peakTop;
        }

        /// <summary>
        /// Finds first negative peak at least as long as minDuration and no longer than maxDuration in data
        /// </summary>
        /// <param name="data">List of analysis information to search for negative peak</param>
        /// <param name="minDuration">minimum length of negative peak</param>
        /// <param name="maxDuration">maximum length of negative peak</param>
        /// <param name="minAmplitude">minimum amplitude of negative peak</param>
        /// <param name="maxAmplitude">maximum amplitude of negative peak</param>
        /// <returns>first AnalyzeInformation containing negative peak data if found, else null</returns>
        public static AnalyzeInfo1D FindFirstNegativePeak(IList<AnalyzeInfo1D> data, TimeSpan minDuration, TimeSpan maxDuration, double minAmplitude, double maxAmplitude)
        {
            if (data == null || data.Count == 0)
                throw new ArgumentException("Can't be null or empty.", "data");

            // The search for a negative peak starts at a fixed 1800 ms, not at the first sample,
            // so any bottom at or before that time is never considered, whatever the data holds.
            TimeSpan start = TimeSpan.FromMilliseconds(1800);
            // As with the positive search, a null bottom here means no negative peak is reported.
            AnalyzeInfo1D peakBottom = FindLocalBottomAfter(data, start);
            if (peakBottom == null)
                return null;

            // Candidates are tried in time order, so the first bottom that satisfies duration and
            // amplitude wins even if a deeper one follows.
            while (NegativePeakIsValid(data, peakBottom, minDuration, maxDuration, minAmplitude, maxAmplitude) == false)
            {
                AnalyzeInfo1D nextBottom = FindLocalBottomAfter(data, peakBottom.Time);
                if (nextBottom == null)
                    return null;

                peakBottom = nextBottom;
            }

            return peakBottom;
        }

        /// <summary>
        /// Determines if specified peak is a valid 'take-away' positive peak given min, max time, and max amplitude
        /// </summary>
        /// <param name="data">Range of analysis data to check</param>
        /// <param name="peakTop">Current information containing potential peak</param>
        /// <param name="minDuration">minimum length of positive peak</param>
        /// <param name="maxDuration">maximum length of positive peak</param>
        /// <param name="minAmplitude">minimum amplitude of positive peak</param>
        /// <param name="maxAmplitude">maximum amplitude of positive peak</param>
        /// <returns>true if peak is a valid positive peak</returns>
        private static bool PositivePeakIsValid(IList<AnalyzeInfo1D> data, AnalyzeInfo1D peakTop, TimeSpan minDuration, TimeSpan maxDuration, double minAmplitude, double maxAmplitude)
        {
            AnalyzeInfo1D localBottomBefore = FindLocalBottomBefore(data, peakTop.Time);
            AnalyzeInfo1D localBottomAfter = FindLocalBottomAfter(data, peakTop.Time);

            if (localBottomBefore == null || localBottomAfter == null) // Can't be a valid positive peak without these
                return false;

            // The peak spans from the bottom before the top to the bottom after it, so its
            // duration is measured base to base, not at half height.
            TimeInterval positivePeakInterval = new TimeInterval(localBottomBefore.Time, localBottomAfter.Time);

            if (positivePeakInterval.Duration >= minDuration && positivePeakInterval.Duration <= maxDuration)
            {
                double peakAmplitRising = peakTop.Element.Value - localBottomBefore.Element.Value;
                double peakAmplitFalling = peakTop.Element.Value - localBottomAfter.Element.Value;
                
                // Finding the maximum over the same interval lets the check below reject a top
                // that is only a shoulder on a higher peak.
                AnalyzeInfo1D localMax = Numerics.FindMax(data, positivePeakInterval.Start, positivePeakInterval.End);

                // Both flanks must fall inside the amplitude range. For example, bottoms at 2 and
                // 5 with a top at 9 give rises of 7 and 4, and both must lie within [minAmplitude,
                // maxAmplitude].
                if (peakAmplitRising >= minAmplitude && peakAmplitRising <= maxAmplitude && 
                    peakAmplitFalling >= minAmplitude && peakAmplitFalling <= maxAmplitude &&
                    ReferenceEquals(peakTop, localMax)) // The peak top must be the highest point of the interval
                {
                    Log.DALRETIX.Debug("Spin Kick take-away peak successfully found at " + peakTop.Time);
                    return true;  // Positive Peak was located that fulfulls criteria
                }
            }

            return false; // This positive peak doesn't qualify
        }

        /// <summary>
        /// Determines if specified peak is a valid 'take-away' negative peak given min, max time, and max amplitude
        /// </summary>
        /// <param name="data">Range of analysis data to check</param>
        /// <param name="peakBottom">Current information containing potential peak</param>
        /// <param name="minDuration">minimum length of negative peak</param>
        /// <param name="maxDuration">maximum length of negative peak</param>
        /// <param name="minAmplitude">minimum amplitude of negative peak</param>
        /// <param name="maxAmplitude">maximum amplitude of negative peak</param>
        /// <returns>true if peak is a valid negative peak</returns>
        private static bool NegativePeakIsValid(IList<AnalyzeInfo1D> data, AnalyzeInfo1D peakBottom, TimeSpan minDuration, TimeSpan maxDuration, double minAmplitude, double maxAmplitude)
        {
            AnalyzeInfo1D localTopBefore = FindLocalTopBefore(data, peakBottom.Time);
            AnalyzeInfo1D localTopAfter = FindLocalTopAfter(data, peakBottom.Time);

            if (localTopBefore == null || localTopAfter == null) // Can't be a valid negative peak without these
                return false;

            TimeInterval negativePeakInterval = new TimeInterval(localTopBefore.Time, localTopAfter.Time);

            // A too-long window is not rejected at once. It is first narrowed on the side whose
            // top is higher, to where the signal regains the lower top's level.
            if (negativePeakInterval.Duration > maxDuration)
            {
                // The top after the bottom is higher, so the end moves back to the first sample
                // after the bottom that crosses the earlier top's value.
                if (localTopAfter.Element.Value > localTopBefore.Element.Value)
                {
                    // FindCrosspoints throws on an empty list but returns an empty list when
                    // nothing crosses, and FindCrosspointAfter then throws on that empty list.
                    IList<AnalyzeInfo1D> crosspoints = FindCrosspoints(data, localTopBefore.Element.Value);
                    AnalyzeInfo1D updatedTopAfter = FindCrosspointAfter(crosspoints, peakBottom.Time);
                    if (updatedTopAfter != null)
                        localTopAfter = updatedTopAfter;  // Reset the upper bound to match the lower bound value 
                }
                else
                {
                    // The top before the bottom is the higher one, so the start moves forward to
                    // the last crossing of the later top's value before the bottom.
                    IList<AnalyzeInfo1D> crosspoints = FindCrosspoints(data, localTopAfter.Element.Value);
                    // This throws if the crossing list is empty, in the same way as the other
                    // branch.
                    AnalyzeInfo1D updatedTopBefore = FindZeroCrosspointBefore(crosspoints, peakBottom.Time);
                    if (updatedTopBefore != null)
                        localTopBefore = updatedTopBefore;  // Reset the lower bound to match the upper bound value
                }

                // After narrowing, the interval is measured again. The moved end is now a crossing
                // point, not a local top, and the amplitudes below use its value.
                negativePeakInterval = new TimeInterval(localTopBefore.Time, localTopAfter.Time);

                // If even the narrowed window is longer than maxDuration, the bottom is rejected
                // outright and its amplitudes are not checked.
                if (negativePeakInterval.Duration > maxDuration) // Unable to resize the window to make this peak into a valid peak (Example p3data100RU.txt peak at 02.4sec with maxdwell value of 195ms.
                    return false;
            }

            // No FindMin check is applied here, unlike the positive case, so a bottom only needs
            // the duration and both flank amplitudes to qualify.
            if (negativePeakInterval.Duration >= minDuration)
            {
                // With tops at 10 before and 8 after and a bottom at 3, the fall is 7 and the rise
                // is 5. Both must lie within the amplitude range.
                double peakAmplitFalling = localTopBefore.Element.Value - peakBottom.Element.Value;
                double peakAmplitRising = localTopAfter.Element.Value - peakBottom.Element.Value;

                if (peakAmplitFalling >= minAmplitude && peakAmplitFalling <= maxAmplitude &&
                    peakAmplitRising >= minAmplitude && peakAmplitRising <= maxAmplitude)
                {
                    Log.DALRETIX.Debug("Spin Kick take-away peak successfully found at " + peakBottom.Time);
                    return true;  // Negative Peak was located that fulfulls criteria
                }
            }

            return false; // This negative peak doesn't qualify
        }

        /// <summary>
        /// Applies a Savitzky-Golay smoothing routine to the input data vector.
        /// </summary>
        /// <param name="source">The data to be smoothed.</param>
        /// <param name="filterWidth">The width of the convolution smoother.</param>
        /// <returns>A smoothed data vector.</returns>
        public static List<TimeSample<double>> SmoothBySavitzkyGolay(List<TimeSample<double>> source, int filterWidth)
        {
            // Is it too short to smooth?
            if (source.Count <= filterWidth)
            {
                // When the list is too short, the same list instance is returned unsmoothed, so
                // callers may receive their own input back.
                Log.DALRETIX.Debug(string.Format("Could not properly smooth data because the data length of {0} was shorter than the filter width of {1}.",
                    source.Count, filterWidth));
                return source;
            }
            
            // This list will hold the smoothed values.
            List<TimeSample<double>> returnList = new List<TimeSample<double>>();

            // This is how far from the center we'll look when calculating each value.
            int windowWidth = (filterWidth - 1) / 2;

            // Generate the convolution contants for the smoothing operation
            int[] convolutions = GetConvolutionIntegers(filterWidth);

            // Walk through the input data, smoothing as we go
            int filterIndex = filterWidth;
            // sourceIndex is the left edge of the current window, and the window's centre sits
            // windowWidth samples further on.
            int sourceIndex = 0;
            // filterIndex is set inside the loop, so the last pass has sourceIndex = Count -
            // filterWidth. With Count 10 and filterWidth 5 this gives six smoothed values for
            // centres 2 to 7.
            while (filterIndex < source.Count)
            {
                int middleIndex = sourceIndex + windowWidth;
                TimeSample<double> middleSample = source[middleIndex];

                // prepare for the next loop
                filterIndex = sourceIndex + filterWidth;
                
                double sum = 0;
                double divisor = 0;

                // v_sum = conv[-width] * v[index-width] + ... conv[+ width] * v[index + width]
                // v_divisor = conv[-width] + ... conv[+ width]
                for (int x = -windowWidth; x <= windowWidth; x++)  
                {
                    // get the dataelement identified by the convolution array element
                    double value = source[middleIndex + x].Data;
                    // Offset x runs from -windowWidth to +windowWidth and maps to indices 0 to
                    // filterWidth-1 of the coefficient array.
                    int convolution = convolutions[x + (convolutions.Length - 1) / 2];

                    sum += convolution * value;
                    // Dividing by the sum of the integer coefficients normalises the weights, so a
                    // constant input stays constant. For example, [7,11,13,11,7] sums to 49.
                    divisor += convolution; 
                }

                // Finally, calculate the data for this point.
                double newValue = sum / divisor;
                // The smoothed value keeps the centre sample's time stamp, so the time axis is
                // unchanged.
                returnList.Add(new TimeSample<double>(middleSample.Time, newValue));

                sourceIndex++;
            }

            // Restore the original data to the start or end of the list
            for (int x = 0; x < windowWidth; x++)
            {
                // The first and last windowWidth samples have no full window, so they are copied
                // raw. With Count 10 and filterWidth 5, samples 0, 1, 8 and 9 go in unsmoothed,
                // and the output length equals the input length.
                returnList.Insert(x, source[x]);
                returnList.Add(source[source.Count - windowWidth + x]);
            }

            return returnList;
        }        
        
        /// <summary>
        /// Applies a Savitzky-Golay smoothing routine to the input data vector.
        /// </summary>
        /// <param name="source">The data to be smoothed.</param>
        /// <param name="filterWidth">The width of the convolution smoother.</param>
        /// <returns>A smoothed data vector.</returns>
        public static DataVector SmoothBySavitzkyGolay(DataVector source, int filterWidth)
        {
            // Is it too short to smooth?
            if (source.Count <= filterWidth)
            {
                Log.DALRETIX.Debug(string.Format("Could not properly smooth data because the data length of {0} was shorter than the filter width of {1}.",
                    source.Count, filterWidth));
                // As in the list overload, the original vector is returned when it is too short.
                return source;
            }

            // The samples are copied into TimeSample form so the list overload does the smoothing.
            // Only time and value survive the copy.
            List<TimeSample<double>> sourceList = source.Elements.Select(element => 
                new TimeSample<double>(element.Time, element.Value)).ToList();

            List<TimeSample<double>> smoothedList = SmoothBySavitzkyGolay(sourceList, filterWidth);
            
            
            // Every smoothed sample takes the first element's unit, so the input is assumed to use
            // one unit throughout.
            string unit = source.Get(0).Unit;

            return new DataVector(smoothedList.Select(element => new DataInfo(unit, element.Data, element.Time)).ToList());
        }

        /// <summary>
        /// Applies a Savitzky-Golay smoothing routine to the input data points
        /// <remarks>The data points X values are used as the time domain, so if X values are not evenly distrubed, 
        /// then the resulting smoothed out points are not going to be either.</remarks>
        /// </summary>
        /// <param name="source">The data to be smoothed.</param>
        /// <param name="filterWidth">The width of the convolution smoother.</param>
        /// <returns>A smoothed data vector.</returns>
        public static IList<Point> SmoothBySavitzkyGolay(IList<Point> source, int filterWidth)
        {
            // A null source throws here, but an empty source (Count 0) takes the too-short path
            // below and is returned as is.
            if (source == null)
                throw new ArgumentException("shouldn't be null or empty", "source");
            // Is it too short to smooth?
            if (source.Count <= filterWidth)
            {
                Log.DALRETIX.Debug(string.Format("Could not properly smooth data because the data length of {0} was shorter than the filter width of {1}.",
                    source.Count, filterWidth));
                return source;
            }

            List<Point> returnList = new List<Point>();

            // This is how far from the center we'll look when calculating each value.
            int windowWidth = (filterWidth - 1) / 2;

            // Generate the convolution contants for the smoothing operation
            int[] convolutions = GetConvolutionIntegers(filterWidth);

            // Walk through the input data, smoothing as we go
            int filterIndex = filterWidth;
            int sourceIndex = 0;
            while (filterIndex < source.Count)
            {
                int middleIndex = sourceIndex + windowWidth;

                // prepare for the next loop
                filterIndex = sourceIndex + filterWidth;

                double sum = 0;
                double divisor = 0;

                // v_sum = conv[-width] * v[index-width] + ... conv[+ width] * v[index + width]
                // v_divisor = conv[-width] + ... conv[+ width]
                for (int x = -windowWidth; x <= windowWidth; x++)
                {
                    // get the dataelement identified by the convolution array element
                    int convolution = convolutions[x + (convolutions.Length - 1) / 2];

                    // Only Y is smoothed, and X is taken from the centre point. Uneven X spacing
                    // is therefore not accounted for in the weights.
                    sum += convolution * source[middleIndex + x].Y; // Average of y value with convolution
                    divisor += convolution;
                }

                // Finally, calculate the data for this point.
                double newValue = sum / divisor;
                returnList.Add(new Point(source[middleIndex].X, newValue));

                sourceIndex++;
            }

            // Restore the original data to the start or end of the list
            for (int x = 0; x < windowWidth; x++)
            {
                // The edge points are copied unchanged, for the same reason as in the TimeSample
                // overload.
                returnList.Insert(x, source[x]);
                returnList.Add(source[source.Count - windowWidth + x]);
            }

            return returnList;
        }    
        
        /// <summary>
        /// Generates a list of convolution integers as ints (no decimals allowed)
        /// </summary>
        private static int[] GetConvolutionIntegers(int filterWidth)
        {
            // Width must be odd so that the window has a single centre sample and equal reach on
            // both sides.
            if (filterWidth % 2 == 0)
            {
                throw new ArgumentException("filterWidth must be odd, and not even.");
            }

            // Negative even widths are caught above, so only negative odd widths reach this check.
            // A width of 1 gives a single coefficient and no smoothing.
            if (filterWidth < 1)
            {
                throw new ArgumentException("filterWidth can't be less than 1.");
            }

            // The multiplier is to make the coefficients more intelligable. 
            // Since we can't have decimals, the following multiplier is a scale value
            // so that the 2D gaussian vector values are not really low.
            int multiplier = Convert.ToInt32(Math.Pow(filterWidth, 2.6));
            int deviation = Convert.ToInt32((filterWidth - 1) / 2); // distance from mean, 0, kind of the x axis. (0 + deviation) is center.
            // The value used as the spread is sqrt(2 * deviation). For width 5 the deviation is 2
            // and the spread is 2.
            double variance = Math.Sqrt(deviation * 2.0); // width of normal distribution, the y axis

            int[] convolutionPoints = new int[filterWidth];

            // Create the gaussian 2D vector based on number of points
            // formula is:
            // 1/( sqrt(2pi) * stdev ) * e^ -( (x-u)^2 / (2 * stdev^2) )
            for(int x = -deviation; x <= deviation; x ++)
            {
                double part1 =  Math.Sqrt(2 * Math.PI) * variance;
                double part2 = 2 * Math.Pow(variance, 2);
                // (x - 0) centres the curve on the middle index, so the weights are symmetric
                // about the sample being smoothed.
                double gaussianPointOfX = Math.Pow(Math.E, - (Math.Pow((x - 0), 2) / part2));
                
                // The values are truncated, not rounded. For width 5 the coefficients come out as
                // [7,11,13,11,7], symmetric and peaking at the centre.
                convolutionPoints[x + deviation] = (int) (0 + multiplier * (1 / part1) * gaussianPointOfX);
            }

            return convolutionPoints;
        }

        /// <summary>
        /// Determines analysis information with maximum y value in entire list
        /// </summary>
        /// <param name="data">List of AnalyzeInfo to search</param>
        /// <returns>Analysis information containing max y value</returns>
        public static AnalyzeInfo2D FindMaxY(IList<AnalyzeInfo2D> data)
        {
            if (data == null || data.Count <= 0)
                throw new ArgumentException("shouldn't be null or empty", "data");

            // The whole list is searched by using the first and last time stamps as bounds, which
            // assumes the list is in time order.
            return FindMaxY(data, data[0].Time, data[data.Count - 1].Time);
        }

        /// <summary>
        /// Determines analysis information with maximum y value in specified time range
        /// </summary>
        /// <param name="data">List of AnalyzeInfo to search</param>
        /// <param name="intervalStart">Starting time range to search</param>
        /// <param name="intervalEnd">Ending time range to search</param>
        /// <returns>Analysis information containing max y value</returns>
        public static AnalyzeInfo2D FindMaxY(IList<AnalyzeInfo2D> data, TimeSpan intervalStart, TimeSpan intervalEnd)
        {
            if (data == null || data.Count <= 0)
                throw new ArgumentException("shouldn't be null or empty", "data");

            AnalyzeInfo2D extremeInformation = null;
            // Starting from double.MinValue means any finite Y replaces it. If no sample falls in
            // the range, the method returns null.
            double extremeValue = double.MinValue;
            foreach (AnalyzeInfo2D information in data)
            {
                if (information.Time >= intervalStart && information.Time <= intervalEnd)
                {
                    // A strict comparison keeps the earliest sample on ties.
                    if (information.Position.Y > extremeValue)
                    {
                        extremeValue = information.Position.Y;
                        extremeInformation = information;
                    }
                }
            }

            return extremeInformation;
        }

        /// <summary>
        /// Determines analysis information with minimum y value in entire list
        /// </summary>
        /// <param name="data">List of AnalyzeInfo to search</param>
        /// <returns>Analysis information containing min y value</returns>
        public static AnalyzeInfo2D FindMinY(IList<AnalyzeInfo2D> data)
        {
            if (data == null || data.Count <= 0)
                throw new ArgumentException("shouldn't be null or empty", "data");

            return FindMinY(data, data[0].Time, data[data.Count - 1].Time);
        }

        /// <summary>
        /// Determines analysis information with minimum y value in specified time range
        /// </summary>
        /// <param name="data">List of AnalyzeInfo to search</param>
        /// <param name="intervalStart">Starting time range to search</param>
        /// <param name="intervalEnd">Ending time range to search</param>
        /// <returns>Analysis information containing min y value</returns>
        public static AnalyzeInfo2D FindMinY(IList<AnalyzeInfo2D> data, TimeSpan intervalStart, TimeSpan intervalEnd)
        {
            if (data == null || data.Count <= 0)
                throw new ArgumentException("shouldn't be null or empty", "data");

            AnalyzeInfo2D extremeInformation = null;
            // Starting from MaxValue means any finite Y replaces it. If the range holds no sample,
            // the result is null.
            double extremeValue = double.MaxValue;
            foreach (AnalyzeInfo2D information in data)
            {
                if (information.Time >= intervalStart && information.Time <= intervalEnd)
                {
                    if (information.Position.Y < extremeValue)
                    {
                        extremeValue = information.Position.Y;
                        extremeInformation = information;
                    }
                }
            }

            return extremeInformation;
        }

        /// <summary>
        /// Determines analysis information with maximum value in entire list
        /// </summary>
        /// <param name="data">List of AnalyzeInfo to search</param>
        /// <returns>Analysis information containing max value</returns>
        public static AnalyzeInfo1D FindMax(IList<AnalyzeInfo1D> data)
        {
            if (data == null || data.Count <= 0)
                throw new ArgumentException("shouldn't be null or empty", "data");
            
            return FindMax(data, data[0].Time, data[data.Count-1].Time);
        }

        /// <summary>
        /// Determines analysis information with minimum value in entire list
        /// </summary>
        /// <param name="data">List of AnalyzeInfo to search</param>
        /// <returns>Analysis information containing min value</returns>
        public static AnalyzeInfo1D FindMin(IList<AnalyzeInfo1D> data)
        {
            if (data == null || data.Count <= 0)
                throw new ArgumentException("shouldn't be null or empty", "data");
            
            return FindMin(data, data[0].Time, data[data.Count - 1].Time);
        }

        /// <summary>
        /// Determines analysis information with maximum value in specified time range
        /// </summary>
        /// <param name="data">List of AnalyzeInfo to search</param>
        /// <param name="intervalStart">Starting time range to search</param>
        /// <param name="intervalEnd">Ending time range to search</param>
        /// <returns>Analysis information containing max value</returns>
        public static AnalyzeInfo1D FindMax(IList<AnalyzeInfo1D> data, TimeSpan intervalStart, TimeSpan intervalEnd)
        {
            if (data == null || data.Count <= 0)
                throw new ArgumentException("shouldn't be null or empty", "data");
            
            AnalyzeInfo1D extremeInformation = null;
            // The bounds are inclusive at both ends. An empty range yields null rather than an
            // exception.
            double extremeValue = double.MinValue;
            foreach (AnalyzeInfo1D information in data)
            {
                // The strict > keeps the first of equal maxima, and PositivePeakIsValid relies on
                // this through its reference comparison.
                if (information.Time >= intervalStart && information.Time <= intervalEnd && information.Element.Value > extremeValue)
                {
                    extremeValue = information.Element.Value;
                    extremeInformation = information;
                }
            }

            return extremeInformation;
        }

        /// <summary>
        /// Determines analysis information with minimum value in specified time range
        /// </summary>
        /// <param name="data">List of AnalyzeInfo to search</param>
        /// <param name="intervalStart">Starting time range to search</param>
        /// <param name="intervalEnd">Ending time range to search</param>
        /// <returns>Analysis information containing min value</returns>
        public static AnalyzeInfo1D FindMin(IList<AnalyzeInfo1D> data, TimeSpan intervalStart, TimeSpan intervalEnd)
        {
            if (data == null || data.Count <= 0)
                throw new ArgumentException("shouldn't be null or empty", "data");

            AnalyzeInfo1D extremeInformation = null;
            double extremeValue = double.MaxValue;
            foreach (AnalyzeInfo1D information in data)
            {
                // The strict < keeps the first of equal minima.
                if (information.Time >= intervalStart && information.Time <= intervalEnd && information.Element.Value < extremeValue)
                {
                    extremeValue = information.Element.Value;
                    extremeInformation = information;
                }
            }

            return extremeInformation;
        }

        /// <summary>
        /// Finds all points that cross the zero point of the list, does not include the first point being zero, 
        /// but does include information points such as that last point if the value changes from the previous point
        /// </summary>
        /// <param name="data">list of AnalyzeInfo1D to search</param>
        /// <returns>list of AnalyzeInfo1D that cross the zero point.</returns>
        public static IList<AnalyzeInfo1D> FindZeroCrosspoints(IList<AnalyzeInfo1D> data)
        {
            // Unlike FindCrosspoints, this returns null for null or empty input instead of
            // throwing.
            if (data == null || data.Count == 0)
                return null;

            return FindCrosspoints(data, 0);
        }

        /// <summary>
        /// Finds all points that cross the specified xvalue point of the list, does not include the first point being zero,
        /// but does include information points such as that last point if the value changes from the previous point
        /// </summary>
        /// <param name="data">list of AnalyzeInfo1D to search</param>
        /// <param name="referenceValue">Value to search</param>
        /// <returns>list of AnalyzeInfo1D that cross the zero point.</returns>
        public static IList<AnalyzeInfo1D> FindCrosspoints(IList<AnalyzeInfo1D> data, double referenceValue)
        {
            if (data == null || data.Count <= 0)
                throw new ArgumentException("shouldn't be null or empty", "data");

            List<AnalyzeInfo1D> crosspoints = new List<AnalyzeInfo1D>();

            // Seeding with the first sample makes it compare with itself, so element 0 is never
            // reported as a crossing.
            AnalyzeInfo1D previousInfo = data[0];
            foreach (AnalyzeInfo1D information in data)
            {
                // A value equal to the reference counts as above it. The sample reported is the
                // first one on the new side, not an interpolated point.
                if ((previousInfo.Element.Value >= referenceValue && information.Element.Value < referenceValue) ||
                     (previousInfo.Element.Value < referenceValue && information.Element.Value >= referenceValue))
                {
                    crosspoints.Add(information);
                }
                previousInfo = information;
            }

            return crosspoints;
        }

        /// <summary>
        /// Returns AnalayzeInfo1D before the referenceTime. Requires crosspoints or referencepoints info that
        /// can be created by calling FindZeroCrosspoints or FindCrosspoints by a specific value
        /// </summary>
        /// <param name="crosspoints">List of AnalyzeInfo1D to search, can be reference points, crosspoints, or other value</param>
        /// <param name="referenceTime">Time to search in crosspoints</param>
        /// <returns>AnalyzeInfo1D if found, else null</returns>
        public static AnalyzeInfo1D FindZeroCrosspointBefore(IList<AnalyzeInfo1D> crosspoints, TimeSpan referenceTime)
        {
            if (crosspoints == null || crosspoints.Count == 0)
                throw new ArgumentException("Must not be null or empty.", "crosspoints");

            AnalyzeInfo1D closest = null;
            foreach (AnalyzeInfo1D information in crosspoints)
            {
                // Crossings are assumed to be in time order, so the last match is the one closest
                // before referenceTime. Equal times are excluded.
                if (information.Time < referenceTime)
                {
                    closest = information;
                }
            }

            if(closest == null)
            {
                Log.DALRETIX.Debug(string.Format("Could not find zero crosspoint before {0}", referenceTime));
                return null;
            }

            return closest;
        }

        /// <summary>
        /// Returns AnalayzeInfo1D after the referenceTime. Requires crosspoints or referencepoints info that
        /// can be created by calling FindZeroCrosspoints or FindCrosspoints by a specific value
        /// </summary>
        /// <param name="crosspoints">List of AnalyzeInfo1D to search, can be reference points, crosspoints, or other value</param>
        /// <param name="referenceTime">Time to search in crosspoints</param>
        /// <returns>AnalyzeInfo1D if found, else null</returns>
        public static AnalyzeInfo1D FindCrosspointAfter(IList<AnalyzeInfo1D> crosspoints, TimeSpan referenceTime)
        {
            if (crosspoints == null || crosspoints.Count == 0)
                throw new ArgumentException("Must not be null or empty.", "crosspoints");

            foreach (AnalyzeInfo1D information in crosspoints)
            {
                // The first crossing strictly after referenceTime is returned, which again assumes
                // time order.
                if (information.Time > referenceTime)
                    return information;
            }

            Log.DALRETIX.Debug(string.Format("Could not find zero crosspoint after {0}", referenceTime));
            return null;
        }

        /// <summary>
        /// Find a known local top before referenceTime in list of information
        /// </summary>
        /// <param name="data">Data to search</param>
        /// <param name="referenceTime">Time stamp to local top</param>
        /// <returns>AnalyzeInfo1D if found, else null</returns>
        public static AnalyzeInfo1D FindLocalTopBefore(IList<AnalyzeInfo1D> data, TimeSpan referenceTime)
        {
            // The search starts at the first sample strictly after referenceTime and walks
            // backward. A -1 result skips both loops and returns null.
            int index = GetIndexWithTimeAfter(data, referenceTime);

            //Seek down to where slope is negative
            while(index >= 0) // Can't go any lower
            {
                // First the search backs up to a falling sample. The top is the nearest earlier
                // sample that is not falling.
                if (data[index].Speed < 0)
                    break; // Found negative slope, can find top nearest to reference value
                index--;
            }

            if (index < 0)
                return null; //Was unable to set index to a stable negative slope

            //Still seeking down
            while(index >= 0)
            {
                // The sample returned is the first one, going back, whose speed is zero or more,
                // so it may be the rising sample just before the top.
                if (data[index].Speed >= 0)
                    return data[index];

                index--;
            }

            return null;    // Didn't find the local top at the end of the data before the reference time
        }

        /// <summary>
        /// Find a known local top after referenceTime in list of information
        /// </summary>
        /// <param name="data">Data to search</param>
        /// <param name="referenceTime">Time stamp to local top</param>
        /// <returns>AnalyzeInfo1D if found, else null</returns>
        public static AnalyzeInfo1D FindLocalTopAfter(IList<AnalyzeInfo1D> data, TimeSpan referenceTime)
        {
            // This returns null when no sample lies strictly after referenceTime, for example when
            // referenceTime is at or beyond the last sample.
            int index = GetIndexWithTimeAfter(data, referenceTime);
            if (index < 0)
                return null; // No data after referenceTime

            //Seek up to where slope is pos
            while(index < data.Count) // Can't go any higher
            {
                // Samples that are flat or falling are skipped until the signal rises.
                if (data[index].Speed > 0)
                    break; // Found positive slope
                index++;
            }

            if (index >= data.Count)
                return null; //Was unable to set index to a stable positive slope

            //Still seeking up
            while(index < data.Count)
            {
                // The top is the higher of the last rising sample and the sample where speed turns
                // zero or negative. Index 0 can only occur here if the first sample rose and the
                // second did not.
                if (data[index].Speed <= 0)
                {
                    if (index == 0)
                        return data[0]; // Unable to see the point before index for slope reference, return top of line
                    else
                        return data[index].Element.Value > data[index - 1].Element.Value ? data[index] : data[index - 1]; //Found local top after time
                }

                index++;
            }

            return null;
        }

        /// <summary>
        /// Find the last known local bottom before referenceTime
        /// </summary>
        /// <param name="data">Data to search</param>
        /// <param name="referenceTime">Time stamp to seek local bottom</param>
        /// <returns>AnalyzeInfo1D if found, else null</returns>
        public static AnalyzeInfo1D FindLocalBottomBefore(IList<AnalyzeInfo1D> data, TimeSpan referenceTime)
        {
            // This can be -1, in which case the loops are skipped and null comes back.
            int index = GetIndexWithTimeAfter(data, referenceTime);

            //Seek down to where slope is positive
            while (index >= 0) // Can't go any lower
            {
                if (data[index].Speed > 0)
                    break; // Found pos slope
                index--;
            }

            if (index < 0)
                return null; //Was unable to set index to a stable positive slope

            //Still seeking down
            while(index >= 0)
            {
                // Going back from a rising sample, the first sample with speed zero or less is
                // taken as the bottom.
                if (data[index].Speed <= 0)
                    return data[index];

                index--;
            }

            return null;
        }

        /// <summary>
        /// Find a known local bottom after referenceTime in list of information
        /// </summary>
        /// <param name="data">Data to search</param>
        /// <param name="referenceTime">Time stamp to local bottom</param>
        /// <returns>AnalyzeInfo1D if found, else null</returns>
        public static AnalyzeInfo1D FindLocalBottomAfter(IList<AnalyzeInfo1D> data, TimeSpan referenceTime)
        {
            // This returns null when nothing lies after referenceTime.
            int index = GetIndexWithTimeAfter(data, referenceTime);
            if (index < 0)
                return null; // No data after referenceTime

            //Seek up to where slope is negative
            while(index < data.Count) // Can't go any higher
            {
                if (data[index].Speed < 0)
                    break; // Found negative slope
                index++;
            }

            if (index >= data.Count)
                return null; //Was unable to set index to a stable negative slope

            //Still seeking up
            while(index < data.Count)
            {
                // The bottom is the first sample at or after the falling stretch whose speed is
                // zero or more.
                if (data[index].Speed >= 0)
                    return data[index];

                index++;
            }

            return null;
        }

        /// <summary>
        /// Helper function for certain local top and bottom calcs, which finds the index into the data that has a larger time stamp than referenceTime
        /// </summary>
        /// <param name="data">Data to quickly search</param>
        /// <param name="referenceTime">Reference Time stamp to search</param>
        /// <returns>index into data after referenceTime, -1 if not found</returns>
        private static int GetIndexWithTimeAfter(IList<AnalyzeInfo1D> data, TimeSpan referenceTime)
        {
            // A linear scan returns the first strictly later sample. It assumes data is ordered by
            // time.
            for(int idx = 0; idx < data.Count; idx++)
            {
                if (data[idx].Time > referenceTime)
                    return idx;
            }

            return -1; // Could not find index with time after referenceTime
        }

        /// <summary>
        /// Finds all top points between start and end time.  Top points must be higher than min parameter.
        /// </summary>
        /// <param name="analysis">analysis data to search in</param>
        /// <param name="min">min value of local top</param>
        /// <param name="start">start time</param>
        /// <param name="end">end time</param>
        /// <returns>list of AnalyzeInfo1D that look like local tops</returns>
        public static IList<AnalyzeInfo1D> FindTops(IList<AnalyzeInfo1D> analysis, double min, TimeSpan start, TimeSpan end)
        {
            List<AnalyzeInfo1D> possiblePoints = new List<AnalyzeInfo1D>();

            // Each step searches strictly after the previous top's time, so the loop moves forward
            // and ends at the first top after end, or when no further top exists.
            for (AnalyzeInfo1D current = FindLocalTopAfter(analysis, start); current != null && current.Time <= end; current = FindLocalTopAfter(analysis, current.Time))
            {
                // Tops below min are skipped but still advance the search.
                if (current.Element.Value >= min)
                    possiblePoints.Add(current);
            }

            return possiblePoints;
        }

        /// <summary>
        /// Finds all bottom points between start and end time.  Bottom points must be lower than max parameter, but doesn't need to consider end time.
        /// </summary>
        /// <param name="analysis">analysis data to search in</param>
        /// <param name="max">max value of local bottom</param>
        /// <param name="start">start time</param>
        /// <param name="end">end time</param>
        /// <returns>list of AnalyzeInfo1D that look like local bottoms</returns>
        public static IList<AnalyzeInfo1D> FindBottoms(IList<AnalyzeInfo1D> analysis, double max, TimeSpan start, TimeSpan end)
        {
            List<AnalyzeInfo1D> possiblePoints = new List<AnalyzeInfo1D>();

            // Each step searches after the last bottom, and the search runs to the end of the
            // data.
            for (AnalyzeInfo1D current = FindLocalBottomAfter(analysis, start); current != null; current = FindLocalBottomAfter(analysis, current.Time))
            {
                // Bottoms above max are skipped but still advance the search.
                if (current.Element.Value <= max)
                    possiblePoints.Add(current);
            }

            return possiblePoints;
        }

#endregion
    }
#endregion
    
    #region Analysis Info Classes

    /// <summary>
    /// Exception raised when an analysis of data fails.
    /// </summary>
    public class AnalysisException : TelnoRen.Common.Exceptions.BaseCustomException
    {
        /// <summary>
        /// Constructor with message
        /// </summary>
        /// <param name="message">message describing the analysis error.</param>
        public AnalysisException(string message)
            : base (message)
        {
          
        }

        /// <summary>
        /// Constructor with exception and message.
        /// </summary>
        /// <param name="e">other exception that caused this exception</param>
        /// <param name="message">message describing the cause of exception</param>
        public AnalysisException(Exception e, string message)
            : base(message + " " + e)
        {
            
        }

        /// <summary>
        /// Prefix for override.
        /// </summary>
        public override string Prefix
        {
            get
            {
                // An empty prefix leaves the exception message without any added leading text.
                return "";
            }
        }
    }

    /// <summary>
    /// All generic analysis information required for analyzing data.
    /// </summary>
    public class AnalyzeInfo1D : IAnalyzeInfo
    {
        public double Acceleration { get; private set; }

        public SIValue Element{ get; set; }

        /// <summary>
        /// speed of element at specified time.
        /// </summary>
        public double Speed { get; private set; }
        
        /// <summary>
        /// time of information
        /// </summary>
        public TimeSpan Time{ get; set; }

        /// <summary>
        /// Analysis containing generic information about a particular information element.
        /// </summary>
        /// <param name="value">value of the information to store</param>
        /// <param name="time">the time stamp of this information element</param>
        /// <param name="speed">speed of element at the specified time</param>
        /// <param name="acceleration">acceleration at the specified time</param>
        private AnalyzeInfo1D(SIValue value, TimeSpan time, double speed, double acceleration)
        {
            Element = value;
            Time = time;
            Speed = speed;
            Acceleration = acceleration;
        }

        /// <summary>
        /// Analysis containing generic information about a particular information element after evaluating the previous and next elements.
        /// </summary>
        /// <param name="current">value of the time sample to evaluate</param>
        /// <param name="previous">value * time of the time sample to use before the given current sample</param>
        /// <param name="next">value * time next of the time sample to use after the given current sample</param>
        /// <param name="unit">the SIVAlue unit of the current value</param>
        public AnalyzeInfo1D(TimeSample<double> current, TimeSample<double> previous, TimeSample<double> next, SIUnitTypes unit)
        {
            // Strict ordering guarantees both time deltas are positive, so the divisions below
            // never divide by zero.
            if (current.Time <= previous.Time || current.Time >= next.Time) // Make sure time stamps are logically correct
                throw new AnalysisException("previous.Time, time and next.Time must be inequal and non-decreasing in order to calculate speed and acceleration.");

            var previousDelta = current.Time - previous.Time;
            var nextDelta = next.Time - current.Time;

            // Speeds are in value per tick (100 ns), not per second or millisecond.
            var previousSpeed = (current.Data - previous.Data) / previousDelta.Ticks;
            var nextSpeed = (next.Data - current.Data) / nextDelta.Ticks;

            Time = current.Time;
            Element = new SIValue(current.Data, unit);
            // Speed is the mean of the backward and forward slopes. With values 2, 4, 8 one tick
            // apart, the slopes are 2 and 4, giving a speed of 3.
            Speed = (previousSpeed + nextSpeed) / 2;
            // The slope change is divided by the forward interval only. With the 2, 4, 8 example
            // this is (4 - 2) / 1 = 2.
            Acceleration = (nextSpeed - previousSpeed) / nextDelta.Ticks;
        }

        public AnalyzeInfo1D Clone()
        {
            // Clone builds a new wrapper around the same Element instance, so changes made through
            // Element on either object are shared.
            return new AnalyzeInfo1D(this.Element, Time, Speed, Acceleration);
        }
    }

    /// <summary>
    /// All generic analysis information required for analyzing data when evaluating x,y points.
    /// </summary>
    public class AnalyzeInfo2D : IAnalyzeInfo
    {
        /// <summary>
        /// Point of data
        /// </summary>
        public Point Position { get; set; }

        /// <summary>
        /// speed of element at specified time vector representation
        /// </summary>
        public Vector SpeedVector{ get; private set; }

        /// <summary>
        /// speed of element at specified time
        /// </summary>
        public double Speed { get; private set; }
        
        public Vector AccelerationVector { get; private set; }

        public double Acceleration { get; private set; }
        
        /// <summary>
        /// time of information
        /// </summary>
        public TimeSpan Time { get; set; }

        /// <summary>
        ///  Analysis containing generic information about a particular point in reference to other points.
        /// </summary>
        /// <param name="position">position of the data in point object</param>
        /// <param name="speedVector">speed of point as vector</param>
        /// <param name="accelerationVector">acceleration of point as vector</param>
        /// <param name="time">time of the point</param>
        private AnalyzeInfo2D(Point position, Vector speedVector, Vector accelerationVector, TimeSpan time)
        {
            Position = position;
            SpeedVector = speedVector;
            AccelerationVector = accelerationVector;
            // The magnitudes are recomputed from the vectors, so a clone matches the original.
            Speed = Math.Sqrt(Math.Pow(speedVector.X,2) + Math.Pow(speedVector.Y,2));
            Acceleration = Math.Sqrt(Math.Pow(accelerationVector.X,2) + Math.Pow(accelerationVector.Y,2));
            Time = time;
        }

        /// <summary>
        ///  Analysis containing generic information about a particular point in reference to other points.
        ///  <remarks>All point values passed in should be using consistent values with their time value. 
        ///  Example: all X values should be in milliseconds, all Y values should be in speed units like Mph
        ///  and all time values should be in milliseconds</remarks>
        /// </summary>
        /// <param name="position">position of the data in point object</param>
        /// <param name="prevPosition">position of the previous point used in this analysis</param>
        /// <param name="nextPosition">position of the next point used in this analysis</param>
        /// <param name="time">time of the point</param>
        /// <param name="prevTime">time of the previous point, which is needed to calculate speed</param>
        /// <param name="nextTime">time of the next point, which is needed to calculate speed</param>
        public AnalyzeInfo2D(Point position, Point prevPosition, Point nextPosition, TimeSpan time, TimeSpan prevTime, TimeSpan nextTime)
        {
            // Strict ordering keeps both time deltas nonzero for the divisions below.
            if (time <= prevTime || time >= nextTime) // Make sure time stamps are logically correct
                throw new AnalysisException("prevTime, time and nextTime must be inequal and non-decreasing in order to calculate speed and acceleration.");

            Time = time;
            Position = position;

            double deltaPreviousZ, deltaNextZ;
            double deltaPreviousX, deltaPreviousY;
            double deltaNextX, deltaNextY;

            var previousDelta = time - prevTime;
            // Time is measured in units of 1000 ticks (0.1 ms), so rates are per 0.1 ms.
            deltaPreviousZ = (previousDelta.Ticks / 1000d);
            deltaNextZ = ((nextTime - time).Ticks / 1000d);

            deltaPreviousX = (position.X - prevPosition.X) / deltaPreviousZ;
            deltaPreviousY = (position.Y - prevPosition.Y) / deltaPreviousZ;
            
            deltaNextX = (nextPosition.X - position.X) / deltaNextZ;
            deltaNextY = (nextPosition.Y - position.Y) / deltaNextZ;

            // Each component is the mean of the backward and forward slopes, as in the 1D case.
            double speedX = (deltaPreviousX + deltaNextX) / 2;
            double speedY = (deltaPreviousY + deltaNextY) / 2;
            // As in the 1D case, the slope change is divided by the forward interval only.
            double accelerationX = (deltaNextX - deltaPreviousX) / deltaNextZ;
            double accelerationY = (deltaNextY - deltaPreviousY) / deltaNextZ;
            
            SpeedVector = new Vector(speedX, speedY);
            AccelerationVector = new Vector(accelerationX, accelerationY);
            // Speed and Acceleration are Euclidean magnitudes. For example, components 3 and 4
            // give 5.
            Speed = Math.Sqrt(Math.Pow(speedX, 2) + Math.Pow(speedY, 2));
            Acceleration = Math.Sqrt(Math.Pow(accelerationX, 2) + Math.Pow(accelerationY, 2));
        }

        public AnalyzeInfo2D Clone()
        {
            // Clone reuses the private constructor, which recomputes the magnitudes from the
            // copied vectors.
            return new AnalyzeInfo2D(Position, SpeedVector, AccelerationVector, Time);
        }
    }

    /// <summary>
    /// Common analysis information of a sample
    /// </summary>
    public interface IAnalyzeInfo
    {
        /// <summary>
        /// speed at the sample time
        /// </summary>
        double Speed { get; }

        /// <summary>
        /// acceleration at the sample time
        /// </summary>
        double Acceleration { get; }

        /// <summary>
        /// time of the sample
        /// </summary>
        TimeSpan Time { get; }
    }

    #endregion

    /// <summary>
    /// Common phases of a swing
    /// </summary>
    public enum SwingPhases
    {
        Address,
        TakeAway,
        DownSwing,
        FollowThrough,
        Relax,
        /// <summary>
        /// EntireSwing, EntireBackSwing and EntireFrontSwing are spans made up of the single phases
        /// above, not further phases in the sequence.
        /// </summary>
        EntireSwing, // Starting at address, move all through follow through back to address.
        EntireBackSwing, // Address to Top
        EntireFrontSwing // Top to Follow Through
    }
}
