using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Utils.Math;

namespace TelnoRen.Utilities.Time;
using Math = System.Math;

/// <summary>
/// Statistical outlier detection and analysis for clock synchronization data.
/// </summary>
public static class ClockSyncStatistics
{
    /// <summary>
    /// Remove outliers using Peirce's Criterion from MelraLin.Utils.
    /// Performs statistically rigorous outlier detection based on Peirce (1852).
    /// </summary>
    /// <param name="samples">List of offset samples to filter.</param>
    /// <returns>Filtered list with outliers removed.</returns>
    /// <remarks>
    /// Peirce's method determines the maximum allowable deviation from the mean,
    /// based on sample size and the probability of obtaining such deviations.
    /// This is more principled than percentile-based or IQR methods.
    /// </remarks>
    public static List<double> RemoveOutliers(List<double> samples)
    {
        ArgumentNullException.ThrowIfNull(samples);
        // Below four samples, or at sixty and above, the list is returned unfiltered, and it is
        // the caller's own instance rather than a copy.
        if (samples.Count <= 3 || samples.Count >= 60)
            return samples;

        // PeircesCriterion returns a new sequence, so here the result is a fresh list, unlike the
        // early return above.
        return samples.PeircesCriterion().ToList();
    }

    /// <summary>
    /// Remove outliers using Modified Z-Score (Median Absolute Deviation).
    /// More robust than Peirce for skewed distributions.
    /// </summary>
    /// <param name="samples">List of offset samples (one-way offset in seconds).</param>
    /// <param name="threshold">Z-score threshold (typically 3.0-3.5). Values with |Z| > threshold are outliers.</param>
    /// <returns>Filtered list with outliers removed.</returns>
    /// <remarks>
    /// MAD uses median instead of mean, making it robust against outliers themselves.
    /// Threshold of 3.0-3.5 corresponds to ~99-99.7% confidence interval.
    /// </remarks>
    public static List<double> RemoveOutliersMAD(List<double> samples, double threshold = 3.0)
    {
        ArgumentNullException.ThrowIfNull(samples);
        // For fewer than three samples the input list itself is returned, not a copy.
        if (samples.Count < 3)
            return samples; // Not enough data for MAD

        double median = CalculateMedian(samples);
        List<double> deviations = samples.Select(x => Math.Abs(x - median)).ToList();
        double mad = CalculateMedian(deviations);

        // Modified Z-Score consistency constant for normal distribution
        // Critical: k = 1 / qnorm(0.75) ≈ 1.4826
        const double ModifiedZScoreConstant = 1.4826;

        // Use threshold directly, no scaling with sample size
        double cutoff = threshold * mad * ModifiedZScoreConstant;

        // If MAD is near zero, all values are essentially identical - keep samples close to median
        if (mad < 1e-10)
        {
            // With MAD near zero the cutoff would be near zero too, so only values within 1e-10 of
            // the median survive. With more than half the values equal, every differing value is
            // dropped even when it lies close to the rest.
            return samples.Where(x => Math.Abs(x - median) < 1e-10).ToList();
        }

        // The bound is inclusive. For example, with median 5, MAD 1 and threshold 3 the cutoff is
        // about 4.448, so values from about 0.552 to 9.448 are kept.
        return samples.Where(x => Math.Abs(x - median) <= cutoff).ToList();
    }

    /// <summary>
    /// Calculate median of a list of values.
    /// </summary>
    public static double CalculateMedian(List<double> samples)
    {
        // Returning zero for an empty list cannot be told apart from a real median of zero.
        if (samples.Count == 0)
            return 0;

        // Sorting a copy leaves the caller's list unchanged; the result is undefined in meaning if
        // any value is NaN.
        var sorted = samples.OrderBy(v => v).ToList();
        int mid = sorted.Count / 2;

        if (sorted.Count % 2 == 0)
            return (sorted[mid - 1] + sorted[mid]) / 2.0;
        else
            return sorted[mid];
    }

    /// <summary>
    /// Select the samples with minimum round-trip delay.
    /// These are the samples least affected by network congestion.
    /// </summary>
    /// <param name="samples">Raw offset samples with delays.</param>
    /// <param name="keepCount">Number of best samples to keep. If 0, keep best 25%.</param>
    /// <returns>Filtered list with only minimum-delay samples.</returns>
    public static List<(double offset, double delay)> FilterByMinDelay(
        List<(double offset, double delay)> samples,
        int keepCount = 0)
    {
        ArgumentNullException.ThrowIfNull(samples);
        if (samples.Count == 0)
            return samples;

        // Sort by delay ascending (minimum delay first)
        var sortedByDelay = samples.OrderBy(s => s.delay).ToList();

        // Determine how many samples to keep
        if (keepCount <= 0)
        {
            // Default: keep best 25% by delay, but at least 1 sample
            keepCount = Math.Max(1, samples.Count / 4);
        }

        // Select top N samples with minimum delay
        return sortedByDelay.Take(Math.Min(keepCount, sortedByDelay.Count)).ToList();
    }

    /// <summary>
    /// Estimate clock offset using minimum-delay filtering and delay-weighted averaging.
    /// This is the MMT-style sophisticated algorithm.
    /// </summary>
    /// <param name="samples">Raw offset samples with round-trip delays.</param>
    /// <param name="keepBestCount">Number of best samples to keep. 0 = auto (keep 25%).</param>
    /// <param name="madThreshold">MAD outlier detection threshold.</param>
    /// <returns>Estimated offset in seconds.</returns>
    public static double EstimateOffset(
        List<(double offset, double delay)> samples,
        int keepBestCount = 0,
        double madThreshold = 3.0)
    {
        ArgumentNullException.ThrowIfNull(samples);
        if (samples.Count == 0)
            return 0;

        // A lone sample is returned directly, whatever its delay.
        if (samples.Count == 1)
            return samples[0].offset;

        // Step 1: Filter by minimum delay - keep only low-noise samples
        var filteredSamples = FilterByMinDelay(samples, keepBestCount);

        // A single low-delay survivor is returned as is, skipping the MAD step, which would pass
        // it through unchanged anyway.
        if (filteredSamples.Count == 1)
            return filteredSamples[0].offset;

        // Step 2: Among low-delay samples, remove outliers with MAD
        var offsets = filteredSamples.Select(s => s.offset).ToList();
        var cleanOffsets = RemoveOutliersMAD(offsets, madThreshold);

        // Filtering always keeps the median-matching values except in pathological floating-point
        // cases, so this and the next guard fall back to the lowest-delay sample.
        if (cleanOffsets.Count == 0)
            return filteredSamples[0].offset;

        // Map back to samples
        var cleanSamples = filteredSamples.Where(s => cleanOffsets.Contains(s.offset)).ToList();

        if (cleanSamples.Count == 0)
            return filteredSamples[0].offset;

        // Step 3: Delay-weighted average on filtered, outlier-free samples
        return CalculateDelayWeightedMean(cleanSamples);
    }

    /// <summary>
    /// Calculate delay-weighted mean of offset samples.
    /// Samples with lower delays (higher weights) have more influence.
    /// </summary>
    /// <param name="samples">Offset samples with their round-trip delays.</param>
    /// <param name="minDelay">Minimum delay to prevent division by near-zero.</param>
    /// <returns>Delay-weighted mean offset in seconds.</returns>
    /// <remarks>
    /// Uses inverse-square weighting (1/delay²).
    /// Lower delay samples are much more reliable as they're least affected by network jitter.
    ///
    /// Specifically, we weight by 1/(delay²) rather than 1/delay, which gives us:
    /// - Much stronger emphasis on low-delay (high-quality) samples
    /// - Robustness against contaminated/high-delay measurements
    ///
    /// With inverse-square weighting:
    /// - Sample with 0.1ms delay has ~10000x weight of one with 10ms delay
    /// - This forces estimates toward actual true offset, not network congestion artifacts
    /// </remarks>
    public static double CalculateDelayWeightedMean(
        List<(double offset, double delay)> samples,
        double minDelay = 0.0001) // 100 microseconds default
    {
        ArgumentNullException.ThrowIfNull(samples);
        if (samples.Count == 0)
            return 0;

        if (samples.Count == 1)
            return samples[0].offset;

        double weightedSum = 0;
        double weightSum = 0;

        foreach (var (offset, delay) in samples)
        {
            // Ensure minimum delay to avoid division by zero or tiny delays dominating
            double effectiveDelay = Math.Max(delay, minDelay);

            // Inverse-square weighting: gives strong preference for low-delay samples
            // so that high-quality measurements dominate the estimate
            double weight = 1.0 / (effectiveDelay * effectiveDelay);

            weightedSum += offset * weight;
            weightSum += weight;
        }

        // This fallback is reached only if every weight underflows or the sum is not positive;
        // with finite delays the weights stay positive.
        return weightSum > 0 ? weightedSum / weightSum : samples[0].offset;
    }

    /// <summary>
    /// Calculate interval intersection for clock offset bounds.
    /// Implements Marzullo's Algorithm for finding consensus among multiple time sources.
    /// </summary>
    /// <param name="samples">Clock samples with round-trip delays.</param>
    /// <returns>Interval intersection result with bounds.</returns>
    /// <remarks>
    /// Marzullo's Algorithm: Each clock sample defines an interval:
    /// [offset - delay/2, offset + delay/2]
    ///
    /// Finding the intersection of these intervals gives us the tightest
    /// possible bounds on the true clock offset.
    ///
    /// Algorithm:
    /// 1. For each sample, create interval [offset - delay/2, offset + delay/2]
    /// 2. Find maximum of all lower bounds → setLowerBound
    /// 3. Find minimum of all upper bounds → setUpperBound
    /// 4. If setLowerBound ≤ setUpperBound: valid intersection
    ///    - finalOffset = (setLowerBound + setUpperBound) / 2
    ///    - finalBound = (setUpperBound - setLowerBound) / 2
    /// 5. If setLowerBound > setUpperBound: no valid intersection
    ///    - Fall back to delay-weighted mean with minimum delay / 2 as bound
    ///
    /// For single sample: bound = delay / 2 (RTT/2 bound)
    /// </remarks>
    public static (double offset, double bound, bool hasIntersection) CalculateIntervalIntersection(
        List<(double offset, double delay)> samples)
    {
        ArgumentNullException.ThrowIfNull(samples);
        if (samples.Count == 0)
            return (0, double.MaxValue, false);

        // Single sample: use RTT/2 as bound (Cristian's algorithm)
        if (samples.Count == 1)
        {
            var (offset, delay) = samples[0];
            // A lone sample counts as having an intersection even when its delay is negative,
            // which gives a negative bound.
            return (offset, delay / 2.0, true);
        }

        // Marzullo's Algorithm for multiple samples
        double setLowerBound = double.MinValue;
        // These starting values are the identities for Max and Min, so the first sample sets both
        // bounds.
        double setUpperBound = double.MaxValue;

        foreach (var (offset, delay) in samples)
        {
            double bound = delay / 2.0;
            double lowerBound = offset - bound;
            double upperBound = offset + bound;

            // For example, samples (0.010, 0.004) and (0.012, 0.006) give intervals [0.008, 0.012]
            // and [0.009, 0.015], which intersect in [0.009, 0.012]. That yields an offset of
            // 0.0105 and a bound of 0.0015.
            setLowerBound = Math.Max(setLowerBound, lowerBound);
            setUpperBound = Math.Min(setUpperBound, upperBound);
        }

        // Check if valid intersection exists
        if (setLowerBound > setUpperBound)
        {
            // No intersection - fall back to weighted mean with minimum-delay bound
            double offset = CalculateDelayWeightedMean(samples);
            // This bound comes from the single fastest sample and does not reflect how far apart
            // the disjoint intervals lie.
            double minDelay = samples.Min(s => s.delay);
            double statBound = minDelay / 2.0;
            return (offset, statBound, false);
        }

        // Valid intersection found
        double finalOffset = (setLowerBound + setUpperBound) / 2.0;
        // Touching intervals give a bound of zero, and a bound of zero still counts as an
        // intersection.
        double finalBound = (setUpperBound - setLowerBound) / 2.0;

        return (finalOffset, finalBound, true);
    }

    /// <summary>
    /// Evaluate sync quality and confidence in the estimate.
    /// </summary>
    /// <param name="samples">Raw offset samples with delays.</param>
    /// <returns>Quality metrics for assessment.</returns>
    public static ClockSyncQualityReport EvaluateQuality(
        List<(double offset, double delay)> samples)
    {
        ArgumentNullException.ThrowIfNull(samples);
        if (samples.Count == 0)
            return new ClockSyncQualityReport
            {
                EstimatedOffset = 0,
                TheoreticalBound = double.MaxValue,
                StandardError = double.MaxValue,
                SampleCount = 0,
                MinDelay = 0,
                MedianDelay = 0,
                OutliersRemoved = 0
            };

        // Filter by delay and remove outliers using MAD
        var filteredSamples = FilterByMinDelay(samples, 0); // 0 = keep best 25% by delay
        var offsets = filteredSamples.Select(s => s.offset).ToList();
        var cleanOffsets = RemoveOutliersMAD(offsets);

        // Matching is by offset value, so duplicate offsets among the filtered samples are kept or
        // dropped as a group.
        var cleanSamples = filteredSamples.Where(s => cleanOffsets.Contains(s.offset)).ToList();

        // Handle degenerate case
        if (cleanSamples.Count == 0)
        {
            // Keeps the single lowest-delay sample, so the Min and mean below never see an empty
            // list.
            cleanSamples = filteredSamples.Take(1).ToList();
        }

        // Calculate final estimate using delay-weighted mean
        double estimatedOffset = CalculateDelayWeightedMean(cleanSamples);

        // Theoretical bound: minimum delay / 2 (one-way delay symmetric assumption)
        double minDelay = cleanSamples.Min(s => s.delay);
        // This bound is taken from the delays of the clean samples only, so it can exceed half the
        // smallest raw delay when MAD removes the fastest sample.
        double theoreticalBound = minDelay / 2.0;

        // Calculate delay-weighted standard error
        // This treats delay as our measurement uncertainty, not random spread
        // Lower delay = higher confidence
        double totalWeight = 0;
        double weightedVariance = 0;

        foreach (var (offset, delay) in cleanSamples)
        {
            // The 0.0001 floor matches the default minDelay of CalculateDelayWeightedMean, so the
            // weights agree with the mean computed above.
            double effectiveDelay = Math.Max(delay, 0.0001);
            double weight = 1.0 / (effectiveDelay * effectiveDelay);

            totalWeight += weight;
            double diff = offset - estimatedOffset;
            weightedVariance += weight * diff * diff;
        }

        // Standard error with degrees of freedom adjustment
        double stdErr = cleanSamples.Count > 1
            ? Math.Sqrt(weightedVariance / (totalWeight * (cleanSamples.Count - 1)))
            : theoreticalBound;

        // Get median delay for additional insight
        double medianDelay = CalculateMedian(cleanSamples.Select(s => s.delay).ToList());

        return new ClockSyncQualityReport
        {
            EstimatedOffset = estimatedOffset,
            TheoreticalBound = theoreticalBound,
            StandardError = stdErr,
            SampleCount = cleanSamples.Count,
            MinDelay = minDelay,
            MedianDelay = medianDelay,
            OutliersRemoved = samples.Count - cleanSamples.Count
        };
    }
}

/// <summary>
/// Comprehensive quality metrics for evaluating and reporting clock sync estimate confidence.
/// 
/// Provides transparent, detailed information about clock synchronization accuracy and reliability.
/// Use this to evaluate whether sync quality meets your application's requirements:
/// - Real-time systems: Require IsSubMillisecondQuality = true
/// - General applications: Can tolerate ±5-10ms typically available with NTP
/// - Diagnostic/offset checking: Any available measurement is useful
/// </summary>
public sealed record ClockSyncQualityReport
{
    /// <summary>
    /// The final clock offset estimate in seconds.
    /// 
    /// Use estimatedOffset > 0: Remote time is ahead of local time
    /// Use estimatedOffset &lt; 0: Remote time is behind local time
    /// 
    /// Example: -0.062 means remote clock is 62ms slower than local
    /// Example: +0.238 means remote clock is 238ms faster than local
    /// </summary>
    public double EstimatedOffset { get; init; }

    /// <summary>
    /// Theoretical lower bound of estimate uncertainty in seconds.
    /// 
    /// Calculated as: minimum observed network delay / 2
    /// 
    /// Interpretation:
    /// - If this value &lt; 0.0005 (0.5ms): High-quality sync achieved
    /// - If this value &lt; 0.005 (5ms): Acceptable general-purpose sync
    /// - If this value > 0.010 (10ms): Network very congested or server unreachable
    /// 
    /// This is the minimum achievable uncertainty given your network's best observed delay.
    /// Stochastic uncertainty components can only increase this value.
    /// </summary>
    public double TheoreticalBound { get; init; }

    /// <summary>
    /// Standard error of the estimate in seconds.
    /// 
    /// Expected difference between this estimate and actual offset (at ~68% confidence).
    /// 
    /// - If stdErr ≈ theoreticalBound: Consistent network performance
    /// - If stdErr > 2 × theoreticalBound: High noise/jitter in measurements
    /// </summary>
    public double StandardError { get; init; }

    /// <summary>
    /// Number of high-quality samples used in final estimate calculation.
    /// 
    /// After minimum-delay filtering and MAD outlier removal, this indicates
    /// how many samples contributed to the final estimate.
    /// 
    /// Interpretation:
    /// - 1 sample: Single sample used
    /// - 3-5 samples: Consistent good measurements across multiple probes
    /// - 6+ samples: Excellent confidence from multiple high-quality probes
    /// </summary>
    public int SampleCount { get; init; }

    /// <summary>
    /// Minimum round-trip network delay observed in seconds.
    /// 
    /// Lower values indicate faster network paths, better for clock sync.
    /// Directly determines TheoreticalBound: bound = MinDelay / 2
    /// 
    /// Measurements by network type:
    /// - Loopback: &lt;0.5ms typical - achieves ~0.1ms bounds
    /// - LAN: 0.5-2ms - achieves ~1ms bounds  
    /// - Internet: 20-200ms - achieves ~10-100ms bounds
    /// - Congested: &gt;500ms - achieves &gt;250ms bounds (may exceed SNTP timeout)
    /// </summary>
    public double MinDelay { get; init; }

    /// <summary>
    /// Median round-trip network delay across the samples used in the estimate.
    /// 
    /// Represents typical network latency. Compare to MinDelay to understand variance.
    /// - If MedianDelay ≈ MinDelay: Consistent network path
    /// - If MedianDelay >> MinDelay: Variable path or congestion events
    /// </summary>
    public double MedianDelay { get; init; }

    /// <summary>
    /// Number of samples not used in the final estimate.
    /// 
    /// Samples are removed if their delay is high or their offset deviates significantly from the median.
    /// This protects against:
    /// - Network packet corruption
    /// - Timeout spikes (SNTP timeout often observed as outliers)
    /// - Server load spikes
    /// - Clock synchronization algorithms running on server
    /// </summary>
    public int OutliersRemoved { get; init; }

    /// <summary>
    /// Target maximum error bound in seconds.
    /// Value of 0 indicates no target specified.
    /// </summary>
    public double TargetBound { get; init; } = 0;

    /// <summary>
    /// Whether the target error bound was achieved.
    /// Defaults to true.
    /// </summary>
    public bool TargetAchieved { get; init; } = true;

    /// <summary>
    /// Quick assessment: Is this sync of sub-millisecond quality?
    /// True if theoretical bound &lt; 0.5ms.
    /// </summary>
    public bool IsSubMillisecondQuality => TheoreticalBound < 0.0005;  // <500 microseconds

    /// <summary>
    /// Human-readable summary of clock sync quality.
    /// </summary>
    public override string ToString()
    {
        // The target part appears only when a positive TargetBound is set, so a TargetAchieved
        // value on its own is never shown.
        var targetInfo = TargetBound > 0 ? $", Target=±{TargetBound * 1000:F3}ms ({(TargetAchieved ? "achieved" : "NOT achieved")})" : "";
        
        // Values are stored in seconds and shown in milliseconds to three decimals. MedianDelay
        // and IsSubMillisecondQuality are left out of this summary.
        return $"Offset={EstimatedOffset * 1000:F3}ms, " +
               $"Bound=±{TheoreticalBound * 1000:F3}ms, " +
               $"StdErr={StandardError * 1000:F3}ms, " +
               $"Samples={SampleCount}, " +
               $"MinDelay={MinDelay * 1000:F3}ms, " +
               $"Outliers={OutliersRemoved}" +
               targetInfo;
    }
}
