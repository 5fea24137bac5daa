/*
 * Turns the samples of a recent time window into force and centre-of-pressure statistics, and
 * supplies the stand-still and movement tests that derived classes share. GetTriggerResult also
 * records each window's average and variation factor in two dictionaries keyed by the window's
 * last frame time, so a derived class must create those dictionaries before the first call.
 * StandStillDetected and CheckCopForMajorChange only read results and log.
 */
using System.Collections.Concurrent;
using MelraLin.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Math;
using UnitsNet;

namespace TelnoRen.Model.Capture.Trigger;

public abstract class ForceSampleTriggerModel(TimeSpan intervalBetweenRuns, TimeSpan cacheExpirationTime)
    : SampleTriggerModel<ForceSample>(intervalBetweenRuns, cacheExpirationTime)
{
    private const int StandStillThresholdFactor = 10;

    private const int RequiredStandStillAverageInKg = 10;

    private const int RequiredForceInKgForCopAnalysis = 15;

    private const double StandstillMaxCopStandardDeviation = 0.07;

    protected ConcurrentDictionary<TimeSpan, double> Averages;

    protected ConcurrentDictionary<TimeSpan, double> StandardDeviationFactors;

    protected ForceTriggerResult GetTriggerResult(TimeSpan requiredInterval)
    {
        var samples = GetSamplesForInterval(requiredInterval);
        // A null or empty window yields a failed result whose statistics are all zero.
        if (samples == null || samples.Count == 0) return new ForceTriggerResult(false);

        var length = samples.Count;
        var forceValues = new double[length];
        var copPointXValues = new double[length];
        var copPointYValues = new double[length];
        var copPointCounter = 0;

        var average = 0.0;
        for (var i = 0; i < length; ++i)
        {
            var sample = samples[i];
            var forceValue = sample.Fz.KilogramsForce;

            forceValues[i] = forceValue;
            average += forceValue;

            var point = sample.CalculateCOP(Length.Zero);
            // Samples without a centre of pressure are skipped and the rest are packed at the
            // front of the coordinate arrays; copPointCounter counts the filled entries.
            if (!point.HasValue) continue;

            copPointXValues[copPointCounter] = point.Value.X.Meters;
            copPointYValues[copPointCounter] = point.Value.Y.Meters;
            copPointCounter += 1;
        }

        average /= length;
        var sampleStdDev = ArrayMath.SampleStdDev(forceValues, length);

        // The factor is the standard deviation as a percentage of the mean, e.g. 2 kg over an 80
        // kg average gives 2.5.
        var stdFactor = sampleStdDev / average * 100;

        var lastFrame = samples[length - 1];

        // The update delegate returns the current value, so a repeated timestamp keeps its first
        // recorded statistics.
        StandardDeviationFactors.AddOrUpdate(lastFrame.Time, stdFactor, (_, current) => current);
        Averages.AddOrUpdate(lastFrame.Time, average, (_, current) => current);

        // copPointCounter limits these to the filled entries, so skipped samples are not read as
        // zero positions.
        var standardDeviationCenterOfPressureX = ArrayMath.SampleStdDev(copPointXValues, copPointCounter);
        var standardDeviationCenterOfPressureY = ArrayMath.SampleStdDev(copPointYValues, copPointCounter);

        return new ForceTriggerResult(lastFrame, stdFactor, true, average, sampleStdDev,
            standardDeviationCenterOfPressureX,
            standardDeviationCenterOfPressureY);
    }

    protected static bool StandStillDetected(ForceTriggerResult result)
    {
        if (!result.Success) return false;

        // Stand-still needs a factor of at most 10 percent and an average of at least 10 kg; the
        // centre-of-pressure spread, in metres, must also stay at or below 0.07 on both axes.
        if (result.Factor > StandStillThresholdFactor || result.Average < RequiredStandStillAverageInKg) return false;

        if (result.StandardDeviationCenterOfPressureX > StandstillMaxCopStandardDeviation ||
            result.StandardDeviationCenterOfPressureY > StandstillMaxCopStandardDeviation)
            return false;

        var timeStamp = result.LastFrame.Time;
        Log.Model.Info(
            $"Standstill detected at timestamp {timeStamp}. Average force is {result.Average}, factor is {result.Factor}");

        return true;
    }

    protected static bool CheckCopForMajorChange(ForceTriggerResult currentResult, ForceTriggerResult standStillResult)
    {
        // Missing data counts as no change: a failed result, a last frame under 15 kg or a frame
        // without a centre of pressure returns false.
        if (!currentResult.Success) return false;

        if (currentResult.LastFrame.Fz.KilogramsForce < RequiredForceInKgForCopAnalysis) return false;

        var currentLength = currentResult.LastFrame.CalculateCOP(Length.Zero);
        var standstillLenth = standStillResult.LastFrame.CalculateCOP(Length.Zero);

        if (!currentLength.HasValue || !standstillLenth.HasValue) return false;

        return CheckCopForMajorChange(currentLength.Value.X, standstillLenth.Value.X) ||
               CheckCopForMajorChange(currentLength.Value.Y, standstillLenth.Value.Y);
    }

    private static bool CheckCopForMajorChange(Length currentLength, Length standstillLength)
    {
        const double startOffset = 20;
        var toleranceBefore = Convert.ToInt32(startOffset);
        // Positions are rounded to whole centimetres and the accepted range is stand-still minus
        // 20 up to, but not including, stand-still plus 20: a stand-still at 0.50 m allows 30 to
        // 69 cm, so 0.70 m is a major change.
        var standstillInCm = Convert.ToInt32(standstillLength.Meters * 100) - toleranceBefore;
        var currentInCm = Convert.ToInt32(currentLength.Meters * 100);

        var toleranceAfter = toleranceBefore * 2;
        var isInRange = currentInCm >= standstillInCm && currentInCm < standstillInCm + toleranceAfter;

        if (isInRange) return false;

        Log.Model.Debug(
            $"The CoP has moved a lot since standstill was detected. Standstill CoP: {standstillLength}, current CoP: {currentLength}");
        return true;
    }

    public override void Dispose()
    {
        StandardDeviationFactors.Clear();
        Averages.Clear();

        base.Dispose();
    }
}
