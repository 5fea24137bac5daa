/*
 * Detects a fixed sequence in the centre-of-pressure distribution fraction over short windows of
 * cached samples, and raises a trigger when the sequence completes. The abstract base turns the
 * samples of a window into a CopTriggerResult that holds the spread, the extremes and the
 * direction of the fractions. On each analysis run, the sealed shift model advances a four-stage
 * state machine: a still phase, a fall from a high fraction to a low one, a low plateau, and a
 * rise from low to high. Each stage emits its time on its own observable. The last stage also
 * invokes the trigger and restarts the sequence, and five seconds without progress restarts it
 * too.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities.Math;
using CopSample = TelnoRen.Model.Interfaces.CopDistributionSample;

namespace TelnoRen.Model.Capture.Trigger;

public abstract class CopDistributionSampleTriggerModel : SampleTriggerModel<CopSample>
{
    protected CopDistributionSampleTriggerModel(
        TimeSpan intervalBetweenRuns,
        TimeSpan cacheExpirationTime
    ) : base(intervalBetweenRuns, cacheExpirationTime)
    {
    }

    /// <summary>
    /// Takes the cached samples of the last requiredInterval and summarises their distribution
    /// fractions; Success is false when the window is empty or when no sample has a fraction.
    /// </summary>
    protected CopTriggerResult GetTriggerResult(TimeSpan requiredInterval)
    {
        IList<CopSample> samplesForInterval = GetSamplesForInterval(requiredInterval);
        if (samplesForInterval == null || samplesForInterval.Count == 0)
        {
            return new CopTriggerResult(false);
        }

        int intervalCount = samplesForInterval.Count;
        double[] copDistributions = new double[intervalCount];
        // Samples without a fraction are skipped, so only the first lastFilledPosition slots of
        // copDistributions hold data and the rest stay zero.
        int lastFilledPosition = 0;
        // default means no sample has been chosen yet; the first sample with a fraction becomes
        // both max and min.
        CopSample maxCopSample = default;
        CopSample minCopSample = default;

        for (int i = 0; i < intervalCount; i++)
        {
            CopSample sample = samplesForInterval[i];
            if (!sample.LeftRightDistribution.HasValue)
            {
                continue;
            }

            double copDistribution = sample.LeftRightDistribution.Value.DecimalFractions;
            copDistributions[lastFilledPosition++] = copDistribution;

            // Strict comparisons keep the earliest sample on ties, which matters for the trend
            // computed from their times.
            if (maxCopSample == default || copDistribution > maxCopSample.LeftRightDistribution!.Value.DecimalFractions)
            {
                maxCopSample = sample;
            }

            if (minCopSample == default || copDistribution < minCopSample.LeftRightDistribution!.Value.DecimalFractions)
            {
                minCopSample = sample;
            }
        }

        // The result always carries the window's final sample, even when that sample has no
        // fraction.
        CopSample lastSample = samplesForInterval[^1];
        if (minCopSample == default || maxCopSample == default)
        {
            return new CopTriggerResult(lastSample, false, 0, false, 0, 0);
        }

        // Only the filled prefix enters the standard deviation, so skipped samples do not count as
        // zeros.
        double standardDeviation = ArrayMath.SampleStdDev(copDistributions, lastFilledPosition);
        // True when the lowest fraction comes after the highest: for 0.7 at 0 ms and 0.03 at 200
        // ms, the min time 200 is greater than the max time 0, so the trend is decreasing; equal
        // times count as not decreasing.
        bool decreasingTrend = minCopSample.Time > maxCopSample.Time;
        return new CopTriggerResult(
            lastSample,
            true,
            standardDeviation,
            decreasingTrend,
            maxCopSample.LeftRightDistribution!.Value.DecimalFractions,
            minCopSample.LeftRightDistribution!.Value.DecimalFractions);
    }
}

/// <summary>
/// The stage flags below are set in order and cleared together by ResetAndInitialize; RunAnalysis
/// only checks the next unset stage.
/// </summary>
public sealed class CopDistributionShiftTriggerModel : CopDistributionSampleTriggerModel
{
    #region Private fields

    private bool _standStillDetermined;
    private bool _copDistributionPlateauDetermined;
    private bool _negativeCopDistributionShiftDetermined;

    private readonly Subject<TimeSpan> _standStillFound = new();
    private readonly Subject<TimeSpan> _negativeCopDistributionShiftFound = new();
    private readonly Subject<TimeSpan> _copDistributionPlateauFound = new();
    private readonly Subject<TimeSpan> _positiveCopDistributionShiftFound = new();
    /// <summary>
    /// Time of the last stage reached; it starts at zero, which disables the no-progress reset
    /// until standstill is first found, and ResetAndInitialize leaves it unchanged.
    /// </summary>
    private readonly BehaviorSubject<TimeSpan> _mostRecentProgressUpdate = new(TimeSpan.Zero);

    private bool _isDisposed;

    #endregion

    #region Public fields

    public IObservable<TimeSpan> StandStillFound => _standStillFound;
    public IObservable<TimeSpan> NegativeCopDistributionShiftFound => _negativeCopDistributionShiftFound;
    public IObservable<TimeSpan> CopDistributionPlateauFound => _copDistributionPlateauFound;
    public IObservable<TimeSpan> PositiveCopDistributionShiftFound => _positiveCopDistributionShiftFound;

    #endregion

    #region Constructors

    /// <summary>
    /// Runs every 150 ms and keeps samples for 1000 ms × 2 = 2000 ms, twice the longest window
    /// used.
    /// </summary>
    public CopDistributionShiftTriggerModel() : base(
        intervalBetweenRuns: IntervalBetweenRunsInMs,
        cacheExpirationTime: RequiredIntervalForStandStill * MultiplierOfRequiredIntervalToKeepInCache)
    {
        ResetAndInitialize();
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Disposes the four stage subjects and the progress subject before the base; guarded so that
    /// repeated calls do nothing.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            _standStillFound.Dispose();
            _negativeCopDistributionShiftFound.Dispose();
            _copDistributionPlateauFound.Dispose();
            _positiveCopDistributionShiftFound.Dispose();
            _mostRecentProgressUpdate.Dispose();
            base.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Each run works on one stage only, in the order standstill, negative shift, plateau, positive
    /// shift; a stage that does not match simply retries on the next run.
    /// </summary>
    protected override void RunAnalysis()
    {
        // The algorithm is implemented here to optimize for the amount of memory used.
        // To optimize for memory usage the _cachedSamples list is only allowed to
        // retain approximately two times as many indices as needed for the longest sub analysis which is RequiredIntervalForStandStill.
        // What this means is that if we try to find values in the _cachedSamples list like the previous 100ms, we might not find them:
        // A 100ms shift on a 100Hz COP chart would for example mean that -10 indices would be needed but it might only contain +-5.
        // In other words: We can start performing the next sub-analysis as soon as all analyzed samples are removed from the cache,
        // we don't have to finish it.

        if (!_standStillDetermined)
        {
            StandStillAnalysis();
            return;
        }

        // After a reset the standstill flag is false, so this run stops and the next run starts
        // again from standstill detection.
        ResetAnalysisIfNeeded();
        if (!_standStillDetermined) return;
        if (!_negativeCopDistributionShiftDetermined)
        {
            NegativeCopShiftAnalysis();
            return;
        }

        if (!_copDistributionPlateauDetermined)
        {
            CopPlateauAnalysis();
            return;
        }

        PositiveCopShiftAnalysis();
    }

    #endregion

    #region Private methods

    private void StandStillAnalysis()
    {
        CopTriggerResult result = GetTriggerResult(RequiredIntervalForStandStill);
        if (!result.Success)
        {
            Log.Model.Debug($"Getting standard deviation failed");
            return;
        }

        // Still means the standard deviation of the fractions over the last 1000 ms is at most
        // 0.2.
        if (result.StandardDeviation > StandstillMaxCopStandardDeviation)
        {
            return;
        }

        Log.Model.Info($"Standstill detected at timestamp {_lastAnalyzedFrameTime}. Deviation in cop distribution is {result.StandardDeviation}");
        _standStillDetermined = true;
        _standStillFound.OnNext(_lastAnalyzedFrameTime);
        _mostRecentProgressUpdate.OnNext(_lastAnalyzedFrameTime);
    }

    private void ResetAnalysisIfNeeded()
    {
        // Zero means no stage was reached yet. Example: standstill found at 2.0 s and no later
        // stage by 7.1 s gives 5.1 s > 5 s, so the sequence restarts.
        if (_mostRecentProgressUpdate.Value != TimeSpan.Zero &&
            _lastAnalyzedFrameTime - _mostRecentProgressUpdate.Value > MaximumDurationWithoutProgress)
        {
            ResetAndInitialize();
        }
    }

    private void NegativeCopShiftAnalysis()
    {
        CopTriggerResult result = GetTriggerResult(RequiredIntervalForNegativeCopDistributionShift);
        if (!result.Success)
        {
            Log.Model.Debug($"Getting standard deviation failed");
            return;
        }

        // Within the last 300 ms the fraction must reach at least 0.6 and drop to at most 0.05,
        // and the low point must come after the high point.
        if (result.Max >= RequiredCopDistributionDecimalForLoad &&
            result.Min <= RequiredCopDistributionDecimalForBackwardsShift &&
            result.DecreasingTrend)
        {
            Log.Model.Info($"Negative cop distribution shift found at {_lastAnalyzedFrameTime}!");
            _negativeCopDistributionShiftDetermined = true;
            _negativeCopDistributionShiftFound.OnNext(_lastAnalyzedFrameTime);
            _mostRecentProgressUpdate.OnNext(_lastAnalyzedFrameTime);
        }
    }

    private void CopPlateauAnalysis()
    {
        CopTriggerResult result = GetTriggerResult(RequiredDurationOfCopDistributionPlateau);
        if (!result.Success)
        {
            Log.Model.Debug($"Getting standard deviation failed");
            return;
        }

        // Both extremes at or below 0.05 means every fraction in the last 300 ms stayed at or
        // below 0.05.
        if (result.Max <= RequiredCopDistributionDecimalForBackwardsShift &&
            result.Min <= RequiredCopDistributionDecimalForBackwardsShift)
        {
            Log.Model.Info($"Cop distribution plateau found at {_lastAnalyzedFrameTime}!");
            _copDistributionPlateauDetermined = true;
            _copDistributionPlateauFound.OnNext(_lastAnalyzedFrameTime);
            _mostRecentProgressUpdate.OnNext(_lastAnalyzedFrameTime);
        }
    }

    private void PositiveCopShiftAnalysis()
    {
        CopTriggerResult result = GetTriggerResult(RequiredIntervalForPositiveCopDistributionShift);
        if (!result.Success)
        {
            Log.Model.Debug($"Getting standard deviation failed");
            return;
        }

        // Mirror of the negative shift over 400 ms: the low point is at most 0.05, the high point
        // is at least 0.9, and the high point is not earlier than the low point.
        if (result.Max >= RequiredCopDistributionDecimalForForwardsShift &&
            result.Min <= RequiredCopDistributionDecimalForBackwardsShift &&
            !result.DecreasingTrend)
        {
            Log.Model.Info($"Positive cop distribution shift found at {_lastAnalyzedFrameTime}!");
            TriggerAndReset(_lastAnalyzedFrameTime);
        }
    }

    /// <summary>
    /// Subscribers of PositiveCopDistributionShiftFound see the time before the trigger is invoked,
    /// and the reset comes last so the next run begins a new sequence at standstill.
    /// </summary>
    private void TriggerAndReset(TimeSpan timestamp)
    {
        _positiveCopDistributionShiftFound.OnNext(timestamp);
        InvokeTrigger(timestamp);
        ResetAndInitialize();
    }

    /// <summary>
    /// Clears only the stage flags; cached samples and the last progress time are kept.
    /// </summary>
    private void ResetAndInitialize()
    {
        _standStillDetermined = false;
        _negativeCopDistributionShiftDetermined = false;
        _copDistributionPlateauDetermined = false;
    }

    #endregion

    #region Constants

    /// <summary>
    /// A TimeSpan of 150 ms, passed to the base as the spacing between analysis runs.
    /// </summary>
    private static readonly TimeSpan IntervalBetweenRunsInMs = 150.ms();
    private static readonly TimeSpan MaximumDurationWithoutProgress = 5000.ms();
    /// <summary>
    /// The longest window; through MultiplierOfRequiredIntervalToKeepInCache it also sets how long
    /// samples stay cached.
    /// </summary>
    private static readonly TimeSpan RequiredIntervalForStandStill = 1000.ms();
    private static readonly TimeSpan RequiredIntervalForNegativeCopDistributionShift = 300.ms();
    private static readonly TimeSpan RequiredDurationOfCopDistributionPlateau = 300.ms();
    private static readonly TimeSpan RequiredIntervalForPositiveCopDistributionShift = 400.ms();

    private const int MultiplierOfRequiredIntervalToKeepInCache = 2;

    // Detection variables for above intervals

    private const double RequiredCopDistributionDecimalForLoad = 0.6;
    /// <summary>
    /// Low threshold shared by the negative shift, plateau and positive shift stages.
    /// </summary>
    private const double RequiredCopDistributionDecimalForBackwardsShift = 0.05;
    private const double RequiredCopDistributionDecimalForForwardsShift = 0.9;
    private const double StandstillMaxCopStandardDeviation = 0.2;

    #endregion
}
