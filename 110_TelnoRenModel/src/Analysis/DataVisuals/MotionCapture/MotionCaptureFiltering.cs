/*
 * Smooths per-keypoint position tracks with low-pass FIR filters that run forward and then
 * backward, so the output does not lag the input. LowPass takes raw capture data and drops
 * detections that have low confidence or zero position, carrying the last valid one forward for a
 * few frames. It filters the kept samples as one series, maps the results back to their frames and
 * zeroes the rest. AdaptiveLowPass takes tracks that are already extracted and, for each sample,
 * designs a filter whose cutoff follows the average absolute speed in a window around it. Both use
 * FilterZeroPhaseDelay, which can pad with edge values and resets the filter after its passes.
 */
using System.Diagnostics;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MathNet.Filtering.FIR;
using static MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.MotionCaptureDataExtensions;
using System.Collections.Generic;

namespace TelnoRen.Model.Analysis.DataVisuals.MotionCapture;

internal static class MotionCaptureFiltering
{
    /// <summary>
    /// Cutoff is in hertz and is passed to FirCoefficients.LowPass with the sampling rate; Order is
    /// halved with a right shift and passed as that method's half-order, so Order 4 gives
    /// half-order 2.
    /// </summary>
    public record struct LowPassFilterConfig(int Cutoff, int Order, bool UsePadding)
    {
        /// <summary>
        /// The default uses an 8 Hz cutoff and order 4, and pads the edges.
        /// </summary>
        public static LowPassFilterConfig DefaultFilter { get; } = new(8, 4, true);
    }


    /// <summary>
    /// Filter each keypoint's position using a rolling FIR filter. 
    /// </summary>
    public static Dictionary<Halpe26Keypoint, List<Position>> LowPass(MotionCaptureData motionCaptureData, 
        float jointConfidenceThreshold, LowPassFilterConfig filterConfig)
    {
        var filteredDictionary = new Dictionary<Halpe26Keypoint, List<Position>>(motionCaptureData.Keypoints.Count);

        if (motionCaptureData.Keypoints.Count == 0)
        {
            return filteredDictionary;
        }

        var fps = motionCaptureData.AverageFrameRate;

        // The cutoff is capped at a fifth of the frame rate and truncated: at 30 fps, 30 / 5 = 6
        // gives 6 Hz, while at 100 fps the configured 8 is kept.
        var cutoffFilter = (int)Math.Min(filterConfig.Cutoff, fps / 5);

        // One filter instance serves every keypoint and axis; this works because
        // FilterZeroPhaseDelay resets its state after each use.
        var firFilter = new OnlineFirFilter(FirCoefficients.LowPass(
            fps, cutoffFilter, 1, filterConfig.Order >> 1).ToArray());

        // This sets how many invalid frames in a row may reuse the last valid position: 30 fps
        // gives 3, and below 20 fps the floor of 1 applies.
        var maxFramesToFilterForward = Math.Max(1, (int)fps / 10); // 100 milliseconds / 10 frames at 100 fps

        foreach (var keypointData in motionCaptureData.Keypoints)
        {
            // Ids outside the enum become None and are skipped, like keypoints with no detections,
            // so neither appears in the result.
            var keypoint = Enum.IsDefined(typeof(Halpe26Keypoint), keypointData.Id) ? 
                (Halpe26Keypoint)keypointData.Id : Halpe26Keypoint.None;

            var frameCount = keypointData.Detections.Count;

            if (keypoint == Halpe26Keypoint.None || frameCount == 0)
            {
                continue;
            }

            List<Position> filteredPositions = FilterValidPositions(keypointData.Detections, firFilter, 
                                                                    filterConfig, jointConfidenceThreshold, 
                                                                    maxFramesToFilterForward);

            // Indexer assignment means a repeated keypoint id replaces the earlier entry instead
            // of throwing.
            filteredDictionary[keypoint] = filteredPositions;
        }

        return filteredDictionary;
    }


    /// <summary>
    /// Returns one position per input frame. indices maps each frame to its slot in the compacted
    /// coordinate arrays, and -1 marks a frame that was dropped.
    /// </summary>
    private static List<Position> FilterValidPositions(List<Position> positions, 
        OnlineFirFilter filter, LowPassFilterConfig filterConfig, 
                        float jointConfidenceThreshold, int resetThreshold)
    {
        int count = positions.Count;
        Span<int> indices = new int[count];
        indices.Fill(-1); // Unprocessed
        
        var xValues = new double[count];
        var yValues = new double[count];
        var zValues = new double[count];
    
        var validIndex = 0;

        var framesFilteredForward = 0;

        Position? lastValidPosition = null;

        // First pass: collect valid data
        for (int i = 0; i < count; i++)
        {
            var currentPosition = positions[i];

            // A detection is invalid if its confidence is at or below the threshold or if its
            // position is zero.
            if (currentPosition.Confidence <= jointConfidenceThreshold || currentPosition.IsZero())
            {
                framesFilteredForward++;

                // Only the first resetThreshold invalid frames after a valid one get a copy of it.
                // With a threshold of 3, a valid frame 10 and invalid frames 11 to 15, frames 11
                // to 13 repeat frame 10 and frames 14 and 15 are zeroed. Invalid frames before the
                // first valid one are always dropped.
                if (framesFilteredForward <= resetThreshold && lastValidPosition != null)
                {
                    // Filter it forward a few frames, but since we don't know the
                    // next valid point, repeat the last valid one instead.
                    indices[i] = validIndex;
                    xValues[validIndex] = lastValidPosition.Value.X;
                    yValues[validIndex] = lastValidPosition.Value.Y;
                    zValues[validIndex] = lastValidPosition.Value.Z;
                    validIndex++;
                }
            }
            else
            {
                indices[i] = validIndex;
                xValues[validIndex] = currentPosition.X;
                yValues[validIndex] = currentPosition.Y;
                zValues[validIndex] = currentPosition.Z;
                validIndex++;
                // The counter is reset so that each new gap gets its own allowance of carried
                // frames.
                framesFilteredForward = 0;

                lastValidPosition = currentPosition;
            }
        }

        // With no usable frame, every output position is zeroed, and the with expression keeps the
        // record's other fields.
        if (validIndex == 0)
        {
            var emptyResult = new List<Position>(count);
            for (int i = 0; i < count; i++)
            {
                emptyResult.Add(positions[i] with { X = 0, Y = 0, Z = 0 });
            }
            return emptyResult;
        }
    
        // Process only valid values
        var validXValues = validIndex == count ? xValues : xValues[..validIndex];
        var validYValues = validIndex == count ? yValues : yValues[..validIndex];
        var validZValues = validIndex == count ? zValues : zValues[..validIndex];

        // Dropped frames are left out before filtering, so samples on either side of a long gap
        // are smoothed as if they were neighbours.
        var filteredX = FilterZeroPhaseDelay(filter, validXValues, filterConfig);
        var filteredY = FilterZeroPhaseDelay(filter, validYValues, filterConfig);
        var filteredZ = FilterZeroPhaseDelay(filter, validZValues, filterConfig);
    
        // Map filtered values back to positions
        var result = new List<Position>(count);
        
        for (int i = 0; i < count; i++)
        {
            var originalPosition = positions[i];
            int dataIndex = indices[i];

            if (dataIndex < 0)
            {
                // invalid by confidence
                result.Add(originalPosition with { X = 0, Y = 0, Z = 0 });
            }
            else
            {
                result.Add(originalPosition with
                {
                    X = filteredX[dataIndex],
                    Y = filteredY[dataIndex],
                    Z = filteredZ[dataIndex]
                });
            }
        }
        
        return result;
    }


    /// <summary>
    /// Variation on LowPass with formalized options, adapting the cutoff frequency
    /// to the local movement of each sample.
    /// </summary>
    public static Dictionary<Halpe26Keypoint, List<Position>> AdaptiveLowPass(
        double fps, 
        Dictionary<Halpe26Keypoint, List<Position>> mocapSamples,
        LowPassFilterConfig config)
    {
        // An empty input is returned as the same dictionary instance, not a new one.
        if (mocapSamples.Count == 0)
        {
            return mocapSamples;
        }

        var filteredDictionary = new Dictionary<Halpe26Keypoint, List<Position>>(mocapSamples.Count);

        foreach (var (keypoint, list) in mocapSamples)
        {
            // Keypoints that are None, null or empty are skipped and do not appear in the output.
            if (keypoint == Halpe26Keypoint.None || list == null || list.Count == 0)
            {
                continue;
            }

            var valueCount = list.Count;
            var actualX = new double[valueCount];
            var actualY = new double[valueCount];
            var actualZ = new double[valueCount];

            for (var i = 0; i < valueCount; i++)
            {
                actualX[i] = list[i].X;
                actualY[i] = list[i].Y;
                actualZ[i] = list[i].Z;
            }

            // Window for ~0.5 seconds
            var windowSize = (int)Math.Round(fps * 0.5);

            // Each axis gets its own sample-by-sample adaptive pass using the same window size.
            var filteredX = FilterData(fps, config, actualX, windowSize);
            var filteredY = FilterData(fps, config, actualY, windowSize);
            var filteredZ = FilterData(fps, config, actualZ, windowSize);

            var filteredPositions = new List<Position>(valueCount);

            for (var i = 0; i < valueCount; i++)
            {
                filteredPositions.Add(list[i] with
                {
                    X = filteredX[i],
                    Y = filteredY[i],
                    Z = filteredZ[i],
                });
            }

            filteredDictionary.Add(keypoint, filteredPositions);
        }

        return filteredDictionary;
    }


    /// <summary>
    /// For each sample, builds a new filter and filters a whole window around it, keeping only that
    /// sample's output, so the cost grows with the sample count times the window length.
    /// </summary>
    private static double[] FilterData(double fps, LowPassFilterConfig config, double[] data, 
        int windowSize)
    {
        var result = new double[data.Length];
        // With dt = 1 / fps, the gradient is in position units per second.
        var gradient = CalculateGradient(data, 1.0 / fps);

        for (var i = 0; i < data.Length; i++)
        {
            // Calculate the frame window bounds for this sample
            var frameId = i;
            // The window runs from windowSize frames before i up to windowSize - 1 frames after
            // it, since the end is exclusive. At 30 fps windowSize is 15, so sample 20 uses frames
            // 5 to 34, and sample 3 is clipped to frames 0 to 17.
            var windowStart = Math.Max(0, frameId - windowSize);
            var windowEnd = Math.Min(data.Length, frameId + windowSize);
            var windowCount = windowEnd - windowStart;

            var gradientSum = 0.0;
            for (var j = windowStart; j < windowEnd; j++)
            {
                gradientSum += Math.Abs(gradient[j]);
            }

            // Average gradient
            var avgGradient = gradientSum / windowCount;

            // Cutoff frequency adjustment
            var cutoffFrequency = avgGradient * 0.5;

            // Bounds
            cutoffFrequency = Math.Min(Math.Min(Math.Max(cutoffFrequency, 4), 30), fps / 2);

            // The window must hold more than twice the order, so order 4 needs at least 9 samples;
            // otherwise the raw value is kept.
            if (windowCount > 2 * config.Order)
            {
                // A fresh filter is designed per sample because the cutoff can change from one
                // sample to the next.
                var onlineFilter = new OnlineFirFilter(FirCoefficients.LowPass(
                            fps, cutoffFrequency, 1, config.Order >> 1).ToArray());

                var subData = data[windowStart..windowEnd];
                var filteredSubData = FilterZeroPhaseDelay(onlineFilter, subData, config);

                // The sample's own position inside the window selects its filtered value.
                result[i] = filteredSubData[frameId - windowStart];
            }
            else
            {
                result[i] = data[i];
            }
        }

        return result;
    }


    /// <summary>
    /// Returns zeros when there are fewer than two samples. For example, [0, 1, 4] with dt 1 gives
    /// [1, 2, 3]: a forward difference at the start, (4 - 0) / 2 in the middle and a backward
    /// difference at the end.
    /// </summary>
    private static double[] CalculateGradient(double[] data, double dt)
    {
        if (data.Length < 2)
            return new double[data.Length];
        
        var gradient = new double[data.Length];
        
        // Central difference for interior points
        for (int i = 0; i < data.Length; i++)
        {
            if (i == 0)
            {
                // Forward difference for first point
                gradient[i] = (data[1] - data[0]) / dt;
            }
            else if (i == data.Length - 1)
            {
                // Backward difference for last point
                gradient[i] = (data[i] - data[i - 1]) / dt;
            }
            else
            {
                // Central difference for interior points
                gradient[i] = (data[i + 1] - data[i - 1]) / (2.0 * dt);
            }
        }
        
        return gradient;
    }


    /// <summary>
    /// Filter with an FIR filter for each axis separately, set to remove the delay (phase shift) caused by filtering.
    /// </summary>
    private static double[] FilterZeroPhaseDelay(
        OnlineFirFilter onlineFilter, double[] data, LowPassFilterConfig config)
    {
        // Padding is three times the order, so order 4 adds 12 samples at each end. The filter is
        // reset between the forward and backward passes so the forward state does not carry into
        // the reversed run, and reset again so the next caller starts from a clean state. The
        // slice afterwards removes the padded samples.
        var paddingSize = config.Order * 3;
        // Pad the data to help adjust points at the start and end of the data array
        var paddedData = config.UsePadding ? AddPadding(data, paddingSize) : data;
        
        // Filter the dataX forwards
        var filteredDataForward = onlineFilter.ProcessSamples(paddedData);
        
        // Reset the filter state
        onlineFilter.Reset();
        
        // Reverse the filtered dataX
        Array.Reverse(filteredDataForward);
        
        // Filter the reversed dataX backwards
        var filteredDataBackward = onlineFilter.ProcessSamples(filteredDataForward);
        
        // Reverse the data again to get the correct order
        Array.Reverse(filteredDataBackward);
        
        // Reset the filter state
        onlineFilter.Reset();

        // Make sure we don't return the padding
        var actualData = config.UsePadding 
            ? 
                filteredDataBackward[paddingSize..(paddingSize + data.Length)] 
            :
                filteredDataBackward;

        return actualData;
    }


    /// <summary>
    /// Repeats the edge values: [5, 6, 7] with a padding of 2 gives [5, 5, 5, 6, 7, 7, 7]. The data
    /// must not be empty, which the callers meet by filtering only non-empty series.
    /// </summary>
    private static double[] AddPadding(double[] data, int paddingSize)
    {
        // Create an array with extra space for padding
        double[] paddedData = new double[paddingSize + data.Length + paddingSize];
        
        // Copy the first and last elements of the data with padding
        Array.Fill(paddedData, data[0], 0, paddingSize);
        data.CopyTo(paddedData, paddingSize);
        Array.Fill(paddedData, data[^1], paddingSize + data.Length, paddingSize);
        
        return paddedData;
    }
}
