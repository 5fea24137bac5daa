/*
 * Zero-corrects the horizontal channels of force plate recordings in a take. Process walks the
 * take's force data list and hands each entry to ProcessForceData. That method keeps only V0 or V1
 * data whose sensor plate version maps to a force plate version. It then finds the interval where
 * the person stands still and rejects the entry if the average weight there is below the minimum
 * person weight. GetFramesWithZeroCorrectedHorizontalData averages the horizontal channels over
 * that interval through GetAverageForSelectedChannels and subtracts the average from every frame.
 * A corrected entry replaces the original at the same index; a null result leaves the entry
 * untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Types;
using MotionCatalyst.Logging;
using TelnoRen.Model.DataComputation;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Wrappers;
using ForcePlateDataVersion = MelraLin.Collect.Core.ForcePlate.ForcePlateDataVersion;
using ForcePlateDataChannels = MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate.ForcePlateDataChannels;
using ForceSample = MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate.ForceSample;

namespace TelnoRen.Model.Analysis.TakePreprocessors;

public sealed class ForcePlateCalibrationV1 : ITakePreprocessor
{
    /// <inheritdoc />
    public void Process(ITakeWithData take)
    {
        // Defaults to logging failures at debug level instead of rethrowing them.
        Process(take, false);
    }

    /// <inheritdoc />
    public void Process(ITakeWithData take, bool useExceptions)
    {
        ArgumentNullException.ThrowIfNull(take);

        // Null when the take has no sensor plate, and passed on as null to the version lookup.
        int? dataSensorPlateVersion = take.Entity.Data.SensorPlate?.Version;

        // One exception ends the whole loop, so entries already replaced stay corrected and the
        // remaining ones keep their raw data.
        try
        {
            for (int i = 0; i < take.DataFromFiles.ForceDataList.Count; i++)
            {
                ForceDataWithId forceDataWithId = take.DataFromFiles.ForceDataList[i];

                ForceDataWithId? calibratedDataWithId = ProcessForceData(useExceptions,
                                                                         forceDataWithId,
                                                                         dataSensorPlateVersion);
                if (calibratedDataWithId is not null)
                {
                    // Overwrites by index, and only for non-null results, so skipped entries keep
                    // their original data.
                    take.DataFromFiles.ForceDataList[i] = calibratedDataWithId;
                }
            }
        }
        catch (Exception ex)
        {
            if (useExceptions)
            {
                // A bare throw rethrows the original exception with its stack trace.
                throw;
            }

            Log.Model.Debug(ex, $"Force plate calibration failed.");
        }
    }

    private static ForceDataWithId? ProcessForceData(bool useExceptions,
                                                     ForceDataWithId? fpData,
                                                     int? dataSensorPlateVersion)
    {
        // A null result tells the caller to leave this entry unchanged.
        if (fpData is null || fpData.Data.Count == 0)
        {
            return null;
        }


        if (fpData.Data.Version is not (ForcePlateDataVersion.V0 or ForcePlateDataVersion.V1))
        {
            // No calibration for these versions.
            return null;
        }

        var forcePlateVersion = SensorPlateVersions.GetFromVersionNumber(dataSensorPlateVersion).ForcePlate;
        if (forcePlateVersion is null)
        {
            return null;
        }

        // Unlike the other skips, a null here is reported as an error, and it throws when
        // useExceptions is set.
        var forceSamples = ForcePlateHelper.TryGetForceSamples(fpData.Data, forcePlateVersion);
        if (forceSamples is null)
        {
            if (useExceptions)
            {
                throw new InvalidOperationException($"ForcePlateCalibrationV1.Process(): Could not get force plate data frames v2 from take data. Should not happen, bug?");
            }
            Log.Model.Error($"ForcePlateCalibrationV1.Process(): Could not get force plate data frames v2 from take data. Should not happen, bug?");
            return null;
        }

        TimeInterval intervalOfPersonStandingStill = PersonWeightHelper.GetIntervalOfPersonStandingStill(forceSamples);
        List<ForceSample> forceDataTemp = [];
        // The weight estimate uses only the samples inside the stand-still interval.
        PersonWeightHelper.FilterByTimeInterval(forceSamples, intervalOfPersonStandingStill, static f => f.Time, forceDataTemp);

        var avgWeight = PersonWeightHelper.GetAverageWeight(forceDataTemp);

        // A low average means no person stood on the plate, so there is no reliable baseline to
        // subtract.
        if (avgWeight < PersonWeightConstants.MinimumPersonWeight)
        {
            Log.Model.Debug($"Could not zero set horizontal data. Maximum measured weight of {avgWeight.Kilograms} was not considered to be a human standing on the force plate.");
            return null;
        }

        // The correction reuses the same stand-still interval, but filters the raw frames instead
        // of the converted force samples.
        var calibratedFrames = GetFramesWithZeroCorrectedHorizontalData(fpData.Data.GetFrames(), intervalOfPersonStandingStill);

        Log.Model.Debug($"Successfully zero set horizontal force data. Found person's weight when standing still to be {avgWeight.Kilograms.ToString("#0.0")} kg.");

        // The new entry keeps the version, plate type, device id and layout id, and gets a zero
        // angle.
        return new ForceDataWithId(new ForceData(fpData.Data.Version,
                                                 fpData.Data.ForcePlateType,
                                                 UnitsNet.Angle.Zero,
                                                 calibratedFrames),
                                   fpData.DeviceId,
                                   fpData.LayoutId);
    }

    private static List<RawForceSample> GetFramesWithZeroCorrectedHorizontalData(
        IReadOnlyList<RawForceSample> frames,
        TimeInterval intervalOfPersonStandingStill)
    {
        // Get interval data of person standing still. Note that if the person is not standing still throughout then accuracy is not maintained.
        List<RawForceSample> forceDataTemp = [];
        PersonWeightHelper.FilterByTimeInterval(frames, intervalOfPersonStandingStill, static f => f.Time, forceDataTemp);

        // Compute average of all of the horizontal channels.
        var horizontalChannels = ForcePlateDataChannels.V1Indices.HorizontalChannels.ToArray();
        // The interval duration becomes the duration of the averaged sample.
        var standStillAverage = GetAverageForSelectedChannels(forceDataTemp, horizontalChannels, intervalOfPersonStandingStill.Duration);

        standStillAverage.Validate(false);

        // Make a new copy of the frames and subtract the standStillAverage from the each of the frames
        List<RawForceSample> result = new(frames.Count);
        for (int i = 0; i < frames.Count; i++)
        {
            var newFrame = frames[i];
            // The stand-still baseline is removed from every frame, so a horizontal channel that
            // averaged 1.2 while standing still averages 0 over that interval afterwards.
            newFrame.Subtract(standStillAverage);
            result.Add(newFrame);
        }

        string debugMessage = string.Join(", ",
            horizontalChannels.Select(channelIndex =>
            {
                string name = ForcePlateDataChannels.V1Indices.GetChannelName(channelIndex);
                double value = standStillAverage[channelIndex];
                // Only the horizontal channels are listed in the log, each with its subtracted
                // baseline to two decimals.
                return $"[{name} = [{value:0.00} kg].";
            })
        );

        Log.Model.Debug($"Zero set channels: {debugMessage}");

        return result;
    }

    private static RawForceSample GetAverageForSelectedChannels(
        IEnumerable<RawForceSample> samples,
        IEnumerable<int> channelKeys,
        TimeSpan duration)
    {
        ArgumentNullException.ThrowIfNull(channelKeys);
        ArgumentNullException.ThrowIfNull(samples);

        // The inputs are materialized once so they can be indexed and counted without
        // re-enumeration.
        var channelIndices = channelKeys as int[] ?? channelKeys.ToArray();
        var samplesList = samples as IReadOnlyList<RawForceSample> ?? [.. samples];

        double[] sums = new double[channelIndices.Length];

        for (int i = 0; i < samplesList.Count; i++)
        {
            var sample = samplesList[i];
            for (int j = 0; j < channelIndices.Length; j++)
            {
                // sums[j] accumulates the channel at channelIndices[j], so sums keeps the order of
                // the channel keys and not the raw channel numbers.
                sums[j] += sample[channelIndices[j]];
            }
        }

        float[] averages = new float[channelIndices.Length];
        for (int i = 0; i < channelIndices.Length; i++)
        {
            // For example, values 2.0 and 4.0 sum to 6.0, and 6.0 divided by 2 samples gives 3.0.
            // With no samples, each average is 0 divided by 0, which is NaN.
            averages[i] = (float)(sums[i] / samplesList.Count);
        }

        // The returned sample carries only the selected channel indices and their averages.
        return new RawForceSample(channelIndices, averages, duration);
    }
}
