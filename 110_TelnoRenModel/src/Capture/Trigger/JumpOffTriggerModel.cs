/*
 * Detects the moment a person leaves the force plate after a jump, working in two phases. Each run
 * first searches a one-second window for a standstill. Once one is found, its result becomes the
 * reference, and later runs examine 400 ms windows against it. A jump-off needs the peak average
 * force to reach 1.3 times the standstill average, and then either the current average below the
 * standstill average or a decreasing trend in the three newest standard deviation factors. Each
 * detection publishes on JumpOffFound, raises the trigger event and returns to the standstill
 * phase.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using MotionCatalyst.Logging;
using MelraLin.Utils.Types.Extensions;

namespace TelnoRen.Model.Capture.Trigger
{
    public sealed class JumpOffTriggerModel : ForceSampleTriggerModel
    {
        /// <summary>
        /// Both subjects emit the analyzed frame time of the run that found the event.
        /// </summary>
        private readonly Subject<TimeSpan> _standStillFound = new Subject<TimeSpan>();
        private readonly Subject<TimeSpan> _jumpOffFound = new Subject<TimeSpan>();

        private ForceTriggerResult _standStillResult;
        private bool _standStillDetermined;
        private const int RequiredNumberOfStandardDeviationFactors = 3;
        private const double JumpAverageThresholdFactor = 1.3;
        private static readonly TimeSpan RequiredIntervalForStandStill = 1000.ms();
        private static readonly TimeSpan RequiredIntervalForJumpOff = 400.ms();
        private static readonly TimeSpan IntervalBetweenRunsInMs = 150.ms();
        private const int MultiplierOfRequiredIntervalToKeepInCache = 2;
        private const int RangeForDecreasingStandardDeviation = 3;

        /// <summary>
        /// Passes 150 ms and 2000 ms (twice the standstill window) to the base constructor.
        /// </summary>
        public JumpOffTriggerModel() : base(IntervalBetweenRunsInMs, RequiredIntervalForStandStill * MultiplierOfRequiredIntervalToKeepInCache)
        {
            ResetAndInitialize();
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;

            // IsDisposed is set in finally, so even if a disposal throws, a second Dispose call
            // returns at the guard.
            try
            {
                _jumpOffFound.Dispose();
                _standStillFound.Dispose();
                base.Dispose();
            }
            finally
            {
                IsDisposed = true;
            }
        }

        protected override void RunAnalysis()
        {
            // Until a standstill reference exists, runs only look for one, because jump-off
            // analysis needs its average as the baseline.
            if (_standStillDetermined == false)
            {
                StandStillAnalysis();
                return;
            }

            Log.Model.Debug("Starting JumpOff Analysis");
            JumpOffAnalysis();
        }

        private void StandStillAnalysis()
        {
            var triggerResult = GetTriggerResult(RequiredIntervalForStandStill);

            if (StandStillDetected(triggerResult) == false)
            {
                return;
            }

            // The whole trigger result is kept as the baseline that JumpOffAnalysis compares
            // averages and CheckCopForMajorChange against.
            _standStillResult = triggerResult;
            _standStillDetermined = true;
            _standStillFound.OnNext(_lastAnalyzedFrameTime);
        }

        public IObservable<TimeSpan> StandStillFound => _standStillFound;

        public IObservable<TimeSpan> JumpOffFound => _jumpOffFound;

        private void JumpOffAnalysis()
        {
            var triggerResult = GetTriggerResult(RequiredIntervalForJumpOff);

            if (triggerResult.Success == false)
            {
                Log.Model.Debug("Getting standard deviation failed");
                return;
            }

            // A major change against the standstill reference discards the reference and all
            // collected values, restarting the standstill search.
            if (CheckCopForMajorChange(triggerResult, _standStillResult))
            {
                ResetAndInitialize();
                return;
            }

            // If the maximum average is less than 130% of the average during standstill, then this is not jumpoff yet.
            if (DoesMaxAverageIndicateJump() == false)
            {
                Log.Model.Debug("This is not a jump, max average is too low");
                return;
            }

            // If the current average is less than the average during standstill...
            var averageFactor = triggerResult.Average/_standStillResult.Average;
            // Example: a standstill average of 700 and a current average of 630 give a factor of
            // 0.9, so jump-off is declared without the trend check.
            if (averageFactor < 1)
            {
                Log.Model.Debug($"The average weight is less than 100% of the standstill weight, we have jumpoff. Average factor: {averageFactor}. Timestamp: {_lastAnalyzedFrameTime}");
                SetJumpOffAndReset(_lastAnalyzedFrameTime);
                return;
            }

            // Here the current average is still at or above standstill level, so the decision
            // rests on the standard deviation trend.
            if (AreStandardDeviationFactorsDecreasing() == false)
            {
                Log.Model.Debug($"We do not have a decreasing trend, this is not a jumpoff. Timestamp: {_lastAnalyzedFrameTime}");
                return;
            }

            Log.Model.Info($"Jumpoff detected at timestamp {_lastAnalyzedFrameTime}");

            SetJumpOffAndReset(_lastAnalyzedFrameTime);
        }

        private void SetJumpOffAndReset(TimeSpan timestamp)
        {
            // The observable is notified before the trigger event, and the reset that follows
            // returns to standstill detection for the next jump.
            _jumpOffFound.OnNext(timestamp);
            InvokeTrigger(timestamp);
            ResetAndInitialize();
            Log.Model.Debug("JumpOff found, and we reset the state");
        }

        private bool DoesMaxAverageIndicateJump()
        {
            // Takes the peak of all values in Averages. For example, a standstill average of 700
            // requires a peak of at least 910.
            var maximumAverage = 0.0;
            foreach (var average in Averages)
            {
                if (average.Value > maximumAverage)
                {
                    maximumAverage = average.Value;
                }
            }

            var requiredAverage = _standStillResult.Average * JumpAverageThresholdFactor;
            Log.Model.Debug($"DoesMaxAverageIndicateJump: Max average is {maximumAverage} and required average is {requiredAverage}");

            if (maximumAverage < requiredAverage)
            {
                return false;
            }

            Log.Model.Debug($"The maximum average force is more than {JumpAverageThresholdFactor}x of the standstill average force, so we have a jump but don't know if we have a jumpoff yet. Maximum average: {maximumAverage}, {JumpAverageThresholdFactor}x of standstill average force: {requiredAverage}");
            return true;
        }

        /// <summary>
        /// This is the main jumpoff detection in which we check the standard deviation factors to have a decreasing trend
        /// </summary>
        /// <returns>True when the standard deviation factor values follow a decreasing trend</returns>
        private bool AreStandardDeviationFactorsDecreasing()
        {
            // Pre-check for performance: Return false when we have not enough values
            if (StandardDeviationFactors.Count < RequiredNumberOfStandardDeviationFactors)
            {
                Log.Model.Debug($"Not enough standard deviation factor values, we have {StandardDeviationFactors.Count} but require {RequiredNumberOfStandardDeviationFactors}");
                return false;
            }

            // Sort the collected values by time order, starting with the oldest
            var lastElements = new KeyValuePair<TimeSpan, double>[RequiredNumberOfStandardDeviationFactors];
            // lastElements holds up to three entries in ascending key order, so after the loop it
            // contains the three newest factors, oldest first, whatever order the dictionary
            // enumerates them in.
            var lastElementsIndex = 0;
            foreach (var entry in StandardDeviationFactors)
            {
                if (lastElementsIndex < RequiredNumberOfStandardDeviationFactors)
                {
                    // While filling, the new entry is moved left until its key is not smaller than
                    // its neighbour's.
                    lastElements[lastElementsIndex++] = entry;

                    // Sort by key ascending
                    for (var i = lastElementsIndex-1; i > 0; i--)
                    {
                        if (lastElements[i].Key >= lastElements[i-1].Key)
                            break;

                        (lastElements[i-1], lastElements[i]) = (lastElements[i], lastElements[i-1]);
                    }

                    continue;
                }

                // Once the array is full, entries older than the oldest kept one are skipped. A
                // newer one replaces slot 0 and is moved right to its place.
                if (entry.Key <= lastElements[0].Key)
                    continue;

                {
                    // Overwrite the smallest key with the new value
                    lastElements[0] = entry;

                    // And sort by key ascending
                    for (var i = 0; i < lastElementsIndex-1; i++)
                    {
                        if (lastElements[i].Key <= lastElements[i+1].Key)
                            break;

                        (lastElements[i+1], lastElements[i]) = (lastElements[i], lastElements[i+1]);
                    }
                }
            }

            // Starting at int.MaxValue lets the first factor pass as decreasing.
            var latestFactor = int.MaxValue;
            for (var index = 0; index < lastElementsIndex; index++)
            {
                // Factors are rounded to whole numbers with banker's rounding, so 2.5 becomes 2
                // and 3.5 becomes 4.
                var factor = Convert.ToInt32(Math.Round(lastElements[index].Value, MidpointRounding.ToEven));

                Log.Model.Debug($"{factor}. Last factor: {latestFactor}");
                if (factor >= latestFactor)
                {
                    // Check if the values intermittently are not decreasing but instead are in a defined range which indicates a jumpoff
                    Log.Model.Debug("Checking range....");

                    // A rise or repeat is tolerated while the factor stays below the previous one
                    // plus 3. After 10, values 10 to 12 pass and 13 fails, so 12, 10, 11 counts as
                    // decreasing but 12, 10, 13 does not.
                    var rangeMinimum = latestFactor - RangeForDecreasingStandardDeviation;
                    var rangeMaximum = rangeMinimum + (RangeForDecreasingStandardDeviation * 2);
                    if (factor < rangeMinimum || factor >= rangeMaximum)
                    {
                        return false;
                    }

                    Log.Model.Debug($"Decreasing values detected within a range of {RangeForDecreasingStandardDeviation}: Current value: {factor}, last value: {latestFactor}");
                }

                latestFactor = factor;
            }

            return true;
        }

        private void ResetAndInitialize()
        {
            _standStillDetermined = false;
            // A ForceTriggerResult built with false acts as the empty baseline, and fresh
            // dictionaries drop every value gathered for the previous attempt.
            _standStillResult = new ForceTriggerResult(false);
            StandardDeviationFactors = new ConcurrentDictionary<TimeSpan, double>();
            Averages = new ConcurrentDictionary<TimeSpan, double>();
        }
    }
}
