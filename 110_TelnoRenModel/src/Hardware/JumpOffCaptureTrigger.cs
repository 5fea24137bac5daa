/*
 * Watches a stream of force-plate samples to find first a steady standing phase and then the
 * moment a person leaves the plate in a jump. Each sample from the buffer's DataReceived event is
 * stored in a short-lived MemoryCache. At most once per 150 ms of sample time, an analysis takes
 * the newest window of cached samples, computes force and centre-of-pressure statistics, and
 * records the window's average and variation factor. Standstill checks run until a standstill is
 * stored; after that, jump-off checks compare each window against it. Results go out through two
 * observables, and a jump-off or a large CoP shift resets the state so detection starts again from
 * standstill.
 */
namespace TelnoRen.Model.Hardware
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Subjects;
    using System.Runtime.Caching;
    using MelraLin.Collect.Core;
    using MelraLin.Collect.ForcePlate;
    using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
    using MelraLin.Utils.Types.Extensions;
    using MathNet.Numerics.Statistics;
    using MoreLinq.Extensions;
    using TelnoRen.Services.Logging;
    using UnitsNet;

    public class JumpOffCaptureTrigger : IDisposable
    {
        private readonly MelraLin.Collect.Core.IForcePlateDataBuffer _buffer;

        /// <summary>
        /// The cache holds each sample under a random key, and the dictionary below mirrors those
        /// keys so GetStandardDeviation can ask the cache for all of them at once; only the keys of
        /// that dictionary are ever read.
        /// </summary>
        private readonly MemoryCache _frameCache;
        private readonly CacheItemPolicy _frameCachePolicy;
        private readonly ConcurrentDictionary<string, string> _frameCacheItems;

        /// <summary>
        /// Variation factor (standard deviation as a percentage of the average force) of each
        /// analysed window, keyed by the time of the window's last sample and read in time order
        /// when checking for a decreasing trend.
        /// </summary>
        private ConcurrentDictionary<TimeSpan, double> _standardDeviationFactors;
        /// <summary>
        /// Average force in kgf of each analysed window, under the same keys; its maximum is
        /// compared with the standstill average. Both dictionaries are replaced with new instances
        /// on every reset.
        /// </summary>
        private ConcurrentDictionary<TimeSpan, double> _averages;

        /// <summary>
        /// Standstill is judged over the newest 1000 ms of samples and jump-off over the newest 400
        /// ms.
        /// </summary>
        private readonly TimeSpan RequiredIntervalForStandStill = 1000.ms();
        private readonly TimeSpan RequiredIntervalForJumpOff = 400.ms();

        // We have our jumpoff analysis run at an interval of 150ms
        private readonly TimeSpan IntervalBetweenRunsInMs = 150.ms();

        /// <summary>
        /// Standstill needs a factor of at most 10, so a 70 kgf average allows a standard deviation
        /// of up to 7 kgf.
        /// </summary>
        private const int StandStillThresholdFactor = 10;

        // 10 kg
        private const int RequiredStandStillAverageInKg = 10;

        // we need three of these factors for our jumpoff analysis to work
        private const int RequiredNumberOfStandardDeviationFactors = 3;

        // 1.3 seems to work in practice
        private const double JumpAverageThresholdFactor = 1.3;

        // multiply the required time interval by this number to determine our cache length
        private const int MultiplierOfRequiredIntervalToKeepInCache = 2;

        // maximum change in CoP for standstill analysis
        private const double StandstillMaxCopStandardDeviation = 0.07;

        // the number of decreasing standard deviation factors which have to appear in a sequence as a jumpoff criteria
        private const int RangeForDecreasingStandardDeviation = 3;

        // the minimum number of kilograms-force that a sample weight must have to do CoP computation
        private const int RequiredForceInKgForCopAnalysis = 15;

        private bool _standStillDetermined;
        /// <summary>
        /// Holds the window that produced the standstill; its average and last frame are the
        /// reference for every later jump-off check.
        /// </summary>
        private JumpOffResult _standStillResult;

        private readonly Subject<TimeSpan> _standStillFound = new();
        private readonly Subject<TimeSpan> _jumpOffFound = new();

        /// <summary>
        /// Sample time, not wall-clock time, of the last frame that triggered an analysis; it
        /// starts at zero.
        /// </summary>
        private TimeSpan _lastAnalyzedFrameTime;
        private ForceSample _lastAddedFrame;

        public JumpOffCaptureTrigger(IForcePlateDataBuffer buffer)
        {
            _buffer = buffer;

            // A unique name per instance keeps each trigger's samples in a separate cache.
            _frameCache = new MemoryCache(Guid.NewGuid().ToString());
            _frameCachePolicy = new CacheItemPolicy()
                {
                    Priority = CacheItemPriority.Default,
                    RemovedCallback = RemovedStandStillItems
                };
            _frameCacheItems = new ConcurrentDictionary<string, string>();

            // Must run before subscribing, because the analysis writes into the dictionaries it
            // creates.
            ResetAndInitialize();

            _buffer.DataReceived += ForcePlateDevice_DataReceived;
        }

        private bool _isDisposed;

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _jumpOffFound.Dispose();
                _standStillFound.Dispose();

                _buffer.DataReceived -= ForcePlateDevice_DataReceived;

                // Trim takes a percentage, so 100 asks the cache to evict every entry before it is
                // disposed.
                _frameCache.Trim(100);
        
                _frameCache.Dispose();
                _frameCacheItems.Clear();
                _standardDeviationFactors.Clear();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        private void RemovedStandStillItems(CacheEntryRemovedArguments arguments)
        {
            if (!_frameCacheItems.TryRemove(arguments.CacheItem.Key, out _))
            {
                Log.Model.Error($"Unable to remove the item with key {arguments.CacheItem.Key} from the dictionary");
            }
        }

        private void ForcePlateDevice_DataReceived(IReadOnlyList<ForceSample> forceData)
        {
            // Update the expiry of cache entries
            _frameCachePolicy.AbsoluteExpiration = DateTime.UtcNow.AddMilliseconds(RequiredIntervalForStandStill.TotalMilliseconds * MultiplierOfRequiredIntervalToKeepInCache);

            // Add the new force samples to the cache
            foreach (var forceSample in forceData)
            {
                // A fresh GUID per sample keeps keys distinct even when two samples share a
                // timestamp, since Add refuses an existing key.
                var cacheKey = Guid.NewGuid().ToString();

                if (_frameCache.Add(new CacheItem(cacheKey, forceSample), _frameCachePolicy))
                {
                    if (!_frameCacheItems.TryAdd(cacheKey, "S"))
                    {
                        Log.Model.Error("Adding an element to the cache items failed");
                    }

                    _lastAddedFrame = forceSample;
                }
                else
                {
                    Log.Model.Error("Adding an element to the cache failed");
                }
            }

            // Throttles analysis by sample time: last analysed at 1.20 s and newest frame at 1.30
            // s gives 100 ms, so nothing runs; a frame at 1.35 s triggers analysis.
            if (_lastAddedFrame.Time - _lastAnalyzedFrameTime < IntervalBetweenRunsInMs)
            {
                return;
            }

            if (!_standStillDetermined)
            {
                StandStillAnalysis();
            }
            else
            {
                Log.Model.Debug("Starting JumpOff Analysis");
                
                JumpOffAnalysis();
            }

            // Updated only after an analysis ran, so skipped batches add up until 150 ms have
            // passed.
            _lastAnalyzedFrameTime = _lastAddedFrame.Time;

        }

        /// <summary>
        /// Accepts a standstill only when the 1000 ms window passes every test: factor at most 10,
        /// average at least 10 kgf, and CoP standard deviation at most 0.07 m on both axes.
        /// </summary>
        private void StandStillAnalysis()
        {
            var standDev = GetStandardDeviation(RequiredIntervalForStandStill);

            if (!standDev.Success)
            {
                return;
            }

            if (standDev.Factor > StandStillThresholdFactor)
            {
                return;
            }

            if (standDev.Average < RequiredStandStillAverageInKg)
            {
                return;
            }

            if (standDev.StandardDeviationCenterOfPressureX > StandstillMaxCopStandardDeviation ||
                standDev.StandardDeviationCenterOfPressureY > StandstillMaxCopStandardDeviation)
            {
                return;
            }

            var standStillTimeStamp = standDev.LastFrame.Time;

            Log.Model.Info($"Standstill detected at timestamp {standStillTimeStamp}. Average force is {standDev.Average}, factor is {standDev.Factor}");

            _standStillResult = standDev;
            _standStillDetermined = true;

            // Subscribers receive the time of the window's last sample, and from the next run on,
            // jump-off analysis takes over.
            _standStillFound.OnNext(standStillTimeStamp);
        }

        public IObservable<TimeSpan> StandStillFound => _standStillFound;
        public IObservable<TimeSpan> JumpOffFound => _jumpOffFound;

        /// <summary>
        /// Checks run in order: CoP drift against standstill (which may reset), a past peak above
        /// 1.3 × standstill force, then either a current average below standstill force or a
        /// falling variation trend.
        /// </summary>
        private void JumpOffAnalysis()
        {
            var standDev = GetStandardDeviation(RequiredIntervalForJumpOff);

            if (!standDev.Success)
            {
                Log.Model.Debug("Getting standard deviation failed");

                return;
            }

            Log.Model.Debug($"StdDev is {standDev.StandardDeviation}");

            // Above 15 kgf the current CoP must stay near the standstill CoP; a lighter load skips
            // this check and goes on to the force tests.
            if (standDev.LastFrame.Fz.KilogramsForce > RequiredForceInKgForCopAnalysis)
            {
  
                var copPerson = standDev.LastFrame.CalculateCOP(Length.Zero);
                var copStandStill = _standStillResult.LastFrame.CalculateCOP(Length.Zero);

                // A true result has already reset the state, so the next analyses look for a new
                // standstill.
                if (CheckCopForMajorChange(copPerson.Value.X, copStandStill.Value.X))
                {
                    return;
                }

                if (CheckCopForMajorChange(copPerson.Value.Y, copStandStill.Value.Y))
                {
                    return;
                }
            }

            if (!DoesMaxAverageIndicateJump())
            {
                Log.Model.Debug("This is not a jump, max average is too low");

                return;
            }

            // With a standstill average of 70 kgf, a current window average of 65 kgf gives 0.93,
            // which counts as jump-off.
            var averageFactor = standDev.Average / _standStillResult.Average;

            if (averageFactor < 1)
            {
                // The current average is now less than 100% of the standstill weight, we have a jump off
                var ts = standDev.LastFrame.Time;

                Log.Model.Debug($"The average weight is less than 100% of the standstill weight, we have jumpoff. Average factor: {averageFactor}. Timestamp: {ts}");

                SetJumpOffAndReset(ts);

                return;
            }

            var timestamp = standDev.LastFrame.Time;

            if (!AreStandardDeviationFactorsDecreasing())
            {
                Log.Model.Debug($"We do not have a decreasing trend, this is not a jumpoff. Timestamp: {timestamp}");
                return;
            }

            Log.Model.Info($"Jumpoff detected at timestamp {timestamp}");

            SetJumpOffAndReset(timestamp);

        }

        /// <summary>
        /// Compares positions in whole centimetres: a standstill X of 0.12 m gives 12, so Range(-8,
        /// 40) accepts -8 to 31 cm, and a current 0.35 m (35) resets the state and returns true.
        /// </summary>
        private bool CheckCopForMajorChange(Length currentLength, Length standstillLength)
        {
            var window = Convert.ToInt32(20d);
            var leftSide  = Convert.ToInt32(standstillLength.Meters * 100) - window;
            var range = window*2;
            Log.Model.Debug($"Start: {leftSide}, range: {range}");
            if (!Enumerable.Range(leftSide, range).Contains(Convert.ToInt32(currentLength.Meters * 100)))
            {
                Log.Model.Debug($"The CoP has moved a lot since standstill was detected. Standstill CoP: {standstillLength}, current CoP: {currentLength}");
                ResetAndInitialize();
                return true;
            }

            return false;
        }

        private void SetJumpOffAndReset(TimeSpan timestamp)
        {
            _jumpOffFound.OnNext(timestamp);

            ResetAndInitialize();

            Log.Model.Debug("JumpOff found, and we reset the state");
        }

        private bool DoesMaxAverageIndicateJump()
        {
            // The appended 0.0 keeps Max from throwing when no averages are recorded; in that case
            // the result is 0 and the check fails.
            var maxAverage = Enumerable.Concat(_averages.Select(average => average.Value), new[] { 0.0 }).Max();
            // A 70 kgf standstill needs some recorded window average of at least 91 kgf.
            var requiredAverage = _standStillResult.Average * JumpAverageThresholdFactor;

            Log.Model.Debug($"DoesMaxAverageIndicateJump: Max average is {maxAverage} and required average is {requiredAverage}");

            if (maxAverage < requiredAverage)
            {
                return false;
            }

            Log.Model.Debug($"The maximum average force is more than {JumpAverageThresholdFactor}x of the standstill average force, so we have a jump but don't know if we have a jumpoff yet. " +
                            $"Maximum average: {maxAverage}, {JumpAverageThresholdFactor}x of standstill average force: {requiredAverage}");

            return true;
        }

        private bool AreStandardDeviationFactorsDecreasing()
        {
            if (_standardDeviationFactors.Count < RequiredNumberOfStandardDeviationFactors)
            {
                Log.Model.Debug($"Not enough standard deviation factor values, we have {_standardDeviationFactors.Count} but require {RequiredNumberOfStandardDeviationFactors}");

                return false;
            }

            // Orders by window time and keeps the newest three factors.
            var latestValues = Enumerable.TakeLast(_standardDeviationFactors.OrderBy(s => s.Key), RequiredNumberOfStandardDeviationFactors).ToList();

            // Starting at int.MaxValue lets the first factor pass without a range check.
            var last = int.MaxValue;

            foreach (var sdf in latestValues)
            {
                var current = Convert.ToInt32(Math.Round(sdf.Value));

                Log.Model.Debug($"{current}. Last factor: {last}");

                if (current >= last)
                {
                    // We're not decreasing, or the value is the same

                    Log.Model.Debug("Checking range....");

                    // Only non-decreasing steps reach here; with last at 10, Range(7, 6) covers 7
                    // to 12, so a rise to 12 is tolerated and a rise to 13 fails.
                    if (!Enumerable.Range(last - RangeForDecreasingStandardDeviation, RangeForDecreasingStandardDeviation * 2).Contains(current))
                    {
                        return false;
                    }

                    Log.Model.Debug($"Decreasing values detected within a range of {RangeForDecreasingStandardDeviation}: Current value: {current}, last value: {last}");
                }

                last = current;
            }

            return true;
        }

        /// <summary>
        /// Works on every cached sample, sorts by time, and keeps those within requiredInterval of
        /// the newest; on success it also records the window's factor and average as a side effect.
        /// </summary>
        private JumpOffResult GetStandardDeviation(TimeSpan requiredInterval)
        {
            var keys = _frameCacheItems.ToArray().Select(keyItem => keyItem.Key).ToList();

            var cacheValues = _frameCache.GetValues(keys);

            if (cacheValues == null)
            {
                return new JumpOffResult(false);
            }

            var samples = cacheValues.Select(d => (ForceSample)d.Value);
            var sortedSamples = samples.ToArray().OrderBy(s => s.Time).ToList();

            // Fails unless the cache spans the whole window; a 700 ms span is enough for jump-off
            // (400 ms) but not for standstill (1000 ms).
            if (sortedSamples.Last().Time - sortedSamples.First().Time < requiredInterval)
            {
                // Not enough samples in the cache
                return new JumpOffResult(false);
            }

            // The boundary is inclusive, so a sample exactly requiredInterval older than the
            // newest is kept.
            var filteredSamples = sortedSamples.Where(s => s.Time >= sortedSamples.Last().Time - requiredInterval).ToList();

            var kgs = filteredSamples.Select(s => s.Fz.KilogramsForce).ToList();

            var stdDev = kgs.StandardDeviation();
            var average = kgs.Average();
            // A standard deviation of 3 kgf on a 60 kgf average gives a factor of 5.
            var factor = stdDev / average * 100;

            Log.Model.Debug($"Standard deviation: {stdDev}, while average is {average}. Factor: {factor}");

            // Calculate the standard deviations of the CoP in x and y directions
            var copPositions = filteredSamples.Select(v => v.CalculateCOP(Length.Zero)).ToList();

            var copX = copPositions.Select(x => x.Value.X.Meters).ToList();
            var copY = copPositions.Select(y => y.Value.Y.Meters).ToList();

            var stdCopX = copX.StandardDeviation();
            var stdCopY = copY.StandardDeviation();

            var lastFrame = filteredSamples.Last();

            // Recording happens in both phases, so averages from the standstill phase also count
            // toward the maximum average.
            if (!_standardDeviationFactors.TryAdd(lastFrame.Time, factor))
            {
                Log.Model.Error($"Unable to add standard deviation factor to dictionary. Timespan: {lastFrame.Time}, factor: {factor}");
            }

            if (!_averages.TryAdd(lastFrame.Time, average))
            {
                Log.Model.Error($"Unable to add average force to dictionary. Timespan: {lastFrame.Time}, average force: {average}");
            }

            return new JumpOffResult(
                filteredSamples.Last(),
                factor,
                true,
                average,
                stdDev,
                stdCopX,
                stdCopY);
        }

        /// <summary>
        /// Clears detection state and starts new statistics dictionaries, but leaves the cached
        /// samples in place, so the next standstill check can use recent frames at once.
        /// </summary>
        private void ResetAndInitialize()
        {
            _standStillDetermined = false;

            _standardDeviationFactors = new ConcurrentDictionary<TimeSpan, double>();
            _standStillResult = new JumpOffResult(false);

            _averages = new ConcurrentDictionary<TimeSpan, double>();

        }
    }
}
