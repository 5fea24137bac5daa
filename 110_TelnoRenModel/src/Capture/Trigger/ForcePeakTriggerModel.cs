/*
 * Detects a stand-still, then a raised force plateau, then a release back near the stand-still
 * weight, and fires the trigger at the release. RunAnalysis steps through the stages with two
 * flags, and each stage reads windowed results from the base class, which also records window
 * averages in Averages. Each completed stage publishes the last analysed frame time on its own
 * subject. Loads below the minimum person weight clear the flags, while large centre-of-pressure
 * movement or a finished release calls ResetAndInitialize, restarting at stand-still.
 */
using System.Reactive.Subjects;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using static MelraLin.MotionCatalyst.DomainModel.PersonWeightConstants;

namespace TelnoRen.Model.Capture.Trigger;

public sealed class ForcePeakTriggerModel : ForceSampleTriggerModel
{
    private const double AverageForceThresholdFactor = 1.2;

    private const int ForgivingRangeForStandardDeviation = 3;

    private static readonly TimeSpan IntervalBetweenRuns = 150.ms();

    private static readonly TimeSpan IntervalStandStill = 1000.ms();

    private static readonly TimeSpan IntervalPeak = 200.ms();

    private static readonly TimeSpan IntervalPlateau = 1000.ms();

    private static readonly TimeSpan IntervalRelease = 100.ms();

    private const int MultiplierOfRequiredIntervalToKeepInCache = 2;

    private const int ReturnToStandStillToleranceInKg = 5;

    private const double PlateauMaxCopStandardDeviation = 0.07;

    private readonly Subject<TimeSpan> _forcePlateauFound = new();

    private readonly Subject<TimeSpan> _forceReleaseFound = new();

    private readonly Subject<TimeSpan> _standStillFound = new();

    private ForceTriggerResult _forcePlateauResult;

    private ForceTriggerResult _standStillResult;

    private bool _forcePlateauDetermined;

    private bool _standStillDetermined;

    /// <summary>
    /// The cache keeps twice the stand-still window, 2000 ms; ResetAndInitialize also creates the
    /// dictionaries the base class writes to, which are otherwise unset.
    /// </summary>
    public ForcePeakTriggerModel() : base(IntervalBetweenRuns, IntervalStandStill * MultiplierOfRequiredIntervalToKeepInCache)
    {
        ResetAndInitialize();
    }

    public IObservable<TimeSpan> ForcePlateauFound => _forcePlateauFound;

    public IObservable<TimeSpan> ForceReleaseFound => _forceReleaseFound;

    public IObservable<TimeSpan> StandStillFound => _standStillFound;

    public override void Dispose()
    {
        if (IsDisposed) return;

        try
        {
            _standStillFound.Dispose();
            _forcePlateauFound.Dispose();
            _forceReleaseFound.Dispose();
            base.Dispose();
        }
        finally
        {
            IsDisposed = true;
        }
    }

    protected override void RunAnalysis()
    {
        // Only the stage flags are cleared here; stored results and dictionaries stay until the
        // next ResetAndInitialize.
        if (LastAddedFrame.Fz.KilogramsForce < MinimumPersonWeight.Kilograms)
        {
            _standStillDetermined = false;
            _forcePlateauDetermined = false;
            return;
        }

        if (!_standStillDetermined)
        {
            StandStillAnalysis();
            return;
        }

        if (!_forcePlateauDetermined)
        {
            ForcePeakAnalysis();
            ForcePlateauAnalysis();
            return;
        }

        ForceReleaseAnalysis();
    }

    private void StandStillAnalysis()
    {
        var currentResult = GetTriggerResult(IntervalStandStill);
        if (!StandStillDetected(currentResult)) return;

        _standStillResult = currentResult;
        _standStillDetermined = true;
        _standStillFound.OnNext(_lastAnalyzedFrameTime);
    }

    private void ForcePeakAnalysis()
    {
        var currentResult = GetTriggerResult(IntervalPeak);
        // The check passes when any recorded window average reaches 1.2 times the stand-still
        // average, e.g. 84 kg for a 70 kg stand-still.
        var (doesMeet, currentMaxAverage) = DoesMaxAverageReachForceThreshold();

        // The movement check is skipped only when that threshold is met and the current 200 ms
        // average does not exceed the stored plateau average; otherwise a large centre-of-pressure
        // shift from stand-still restarts detection.
        if (doesMeet && !(currentResult.Average > _forcePlateauResult.Average)) return;

        if (CheckCopForMajorChange(currentResult, _standStillResult)) ResetAndInitialize();
    }

    private (bool doesMeet, double highestAverage) DoesMaxAverageReachForceThreshold()
    {
        var currentMaxAverage = 0.0;
        foreach (var (_, average) in Averages)
            if (average > currentMaxAverage)
                currentMaxAverage = average;

        var averageForceThreshold = _standStillResult.Average * AverageForceThresholdFactor;
        return (currentMaxAverage >= averageForceThreshold, currentMaxAverage);
    }

    private void ForcePlateauAnalysis()
    {
        var currentResult = GetTriggerResult(IntervalPlateau);

        // A plateau needs a successful one-second window averaging at least the stand-still force,
        // with a force standard deviation of at most 3 kg.
        if (!currentResult.Success || _standStillResult.Average > currentResult.Average) return;

        if (currentResult.StandardDeviation > ForgivingRangeForStandardDeviation) return;

        // Centre-of-pressure spread above 0.07 on either axis means the person moved, so detection
        // restarts from stand-still instead of waiting.
        if (currentResult.StandardDeviationCenterOfPressureX > PlateauMaxCopStandardDeviation ||
            currentResult.StandardDeviationCenterOfPressureY > PlateauMaxCopStandardDeviation)
        {
            Log.Model.Trace("CoP standard deviation has changed too much within the plateau stage");
            ResetAndInitialize();
            return;
        }

        var averageForceThreshold = _standStillResult.Average * AverageForceThresholdFactor;
        // Same 1.2 factor as the peak check: a window averaging 80 kg over a 70 kg stand-still
        // keeps waiting.
        if (currentResult.Average < averageForceThreshold) return;

        Log.Model.Debug(
            $"Plateau detected at timestamp {_lastAnalyzedFrameTime}. Average force is {currentResult.Average}, factor is {currentResult.Factor}");

        _forcePlateauResult = currentResult;
        _forcePlateauDetermined = true;
        _forcePlateauFound.OnNext(_lastAnalyzedFrameTime);
    }

    private void ForceReleaseAnalysis()
    {
        var currentResult = GetTriggerResult(IntervalRelease);
        // A failed or empty 100 ms window is ignored and the release stage stays active.
        if (currentResult.LastFrame == null || !currentResult.Success) return;

        if (CheckCopForMajorChange(currentResult, _standStillResult))
        {
            Log.Model.Debug("Could not detect plateau due to excessive movement, resetting");
            ResetAndInitialize();
            return;
        }

        // Release is reached when the average is less than 5 kg above stand-still or below it;
        // e.g. after a 70 kg stand-still, 74 kg fires and 76 kg does not.
        if (currentResult.Average - _standStillResult.Average <
            ReturnToStandStillToleranceInKg ||
            currentResult.Average < _standStillResult.Average)
        {
            Log.Model.Info(
                $"Return to standstill average detected: {_standStillResult.Average} timestamp:{_lastAnalyzedFrameTime}, setting & resetting");
            _forceReleaseFound.OnNext(_lastAnalyzedFrameTime);
            InvokeTrigger(_lastAnalyzedFrameTime);
            // Resetting after firing means the next trigger needs a fresh stand-still and plateau.
            ResetAndInitialize();
        }
    }

    private void ResetAndInitialize()
    {
        _standStillDetermined = false;
        _forcePlateauDetermined = false;
        // Fresh results carry Average 0 and no LastFrame, so comparisons against them before a
        // stage completes use zero.
        _standStillResult = new ForceTriggerResult(false);
        _forcePlateauResult = new ForceTriggerResult(false);
        StandardDeviationFactors = new();
        Averages = new();
    }
}
