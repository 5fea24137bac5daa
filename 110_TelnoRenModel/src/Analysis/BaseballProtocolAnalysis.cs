/*
 * Finds baseball-swing bookmarks in force-plate data. IdentifySwingInitiation returns the latest
 * time at peak total force. IdentifyLoad validates weight and force, then runs three steps in
 * order. GetStandardDeviation cuts the pre-contact samples into chunks about 100 ms long, each
 * tagged with the coefficient of variation of its front-plate Fz. AnalyzeStandardDeviation scans
 * those chunks for lift-off candidates where front force stays low. FindExactLiftOff then walks
 * back from the last candidate to the latest sample still loaded, and IdentifyLoad returns that
 * sample's index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Force;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using UnitsNet;

namespace TelnoRen.Model.Analysis
{
    public class BaseballProtocolAnalysis : ProtocolAnalysis
    {
        /// <summary>
        /// Sets the chunk length. At 1000 samples per second this gives 100 samples per chunk.
        /// </summary>
        private static readonly TimeSpan RequiredIntervalForLoad = 100.ms();

        /// <summary>
        /// Thresholds are kept as plain kilogram-force doubles so they compare directly with
        /// KilogramsForce values.
        /// </summary>
        private static readonly double MinForce = Force.FromKilogramsForce(5)
                                                      .KilogramsForce;

        private static readonly double MinAvgForce = Force.FromKilogramsForce(10)
                                                          .KilogramsForce;

        public static TimeSpan IdentifySwingInitiation(List<TorbetroForceAnalysisResult> data)
        {
            if (data.Count == 0)
                throw new ArgumentException("No samples provided").AddVar(() => data.Count);

            //Note: this is a hack to be sure that we have single point with maximum force
            var maxForce = data.Where(f => f.Time > 500.ms())
                               .Max(t => t.ForcesTotal);

            // Equality uses a 0.01 tolerance, so several samples can match. Last() picks the
            // latest, so equal peaks at 600 ms and 900 ms give 900 ms.
            var forces = data.Where(s => Math.Abs(s.ForcesTotal - maxForce) < 0.01)
                             .ToList();

            if (!forces.Any())
                throw new InconsistencyException("Could not identify maximum Force value when detecting Baseball bookmarks");

            return forces.Last()
                         .Time;
        }

        public static int IdentifyLoad(IReadOnlyList<SynchronizedDualForceSample> samples,
            TimeSpan contactTime,
            Mass personWeight)
        {
            if (samples.Count == 0)
                throw new ArgumentException("No samples provided").AddVar(() => samples.Count);

            if (personWeight < PersonWeightConstants.MinimumPersonWeight)
                throw new ArgumentException("Person weight is below minimum").AddVar(() => personWeight);

            var max = samples.Max(x => x.Sum(v => v.Fz));

            // The peak of the summed Fz across both plates must exceed the minimum person weight
            // expressed as force.
            if (max <= Force.FromKilogramsForce(PersonWeightConstants.MinimumPersonWeight.Kilograms))
                throw new InsufficientForceDetectedException(
                    $"Not enough force/mass on the plates, maximum force is {max.KilogramsForce} kg. Sufficient force is defined as {PersonWeightConstants.MinimumPersonWeight.Kilograms} kg");

            var results = AnalyzeStandardDeviation(GetStandardDeviation(samples, contactTime)).ToList();

            if (!results.Any())
                throw new NotFoundException("No Load bookmark identified");

            var liftOffTime = FindExactLiftOff(results, samples);

            // The lift-off time comes from a sample before the last candidate, and so before
            // contact; this finds that sample's index.
            return samples.FirstIndexBy(v => (v.Time == liftOffTime) && (v.Time < contactTime));
        }

        /// <summary>
        /// Only the last candidate is used. The scan runs backward over samples strictly before it
        /// and returns the first one whose front Fz is not below 5 kgf. Front Fz of 2, 6, 3, 1
        /// before the candidate returns the time of the 6.
        /// </summary>
        private static TimeSpan FindExactLiftOff(IEnumerable<TimeSpan> analysisResults,
            IReadOnlyList<SynchronizedDualForceSample> dataSamples)
        {
            var lastLiftOff = analysisResults.Last();

            var candidates = dataSamples.Where(s => s.Time < lastLiftOff)
                                        .ToList();

            for (var index = candidates.Count - 1; index >= 0; index--)
            {
                var sample = candidates[index];

                if (!(sample.Front.Fz.KilogramsForce < MinForce))
                    return sample.Time;
            }

            // Reached when no earlier sample exists or every earlier front Fz is below 5 kgf.
            throw new NotFoundException($"Could not find any Fz which is less than {MinForce} kg of force before the {lastLiftOff} timestamp");
        }

        /// <summary>
        /// One chunk: Time is its first sample's time, Factor is its front-Fz coefficient of
        /// variation in percent, and Sample is the chunk itself.
        /// </summary>
        private readonly struct StdDevResult
        {
            public readonly TimeSpan Time;
            public readonly double Factor;
            public readonly IEnumerable<SynchronizedDualForceSample> Sample;

            public StdDevResult(TimeSpan time, double factor, IEnumerable<SynchronizedDualForceSample> sample)
            {
                Time = time;
                Factor = factor;
                Sample = sample;
            }
        }

        /// <summary>
        ///     Analyze amount of standard deviation results, and provide the subset of it with possible "load" time stamps
        /// </summary>
        /// <param name="stdDev"></param>
        /// <returns></returns>
        private static List<TimeSpan> AnalyzeStandardDeviation(List<StdDevResult> stdDev)
        {
            // previous holds the last rounded factor. i counts chunks since the last reset.
            // lockPrevious blocks further candidates until a loaded chunk or a falling factor
            // clears it.
            var previous = double.MinValue;
            var lockPrevious = false;
            var i = 0;

            var result = new List<TimeSpan>();

            foreach (var stats in stdDev)
            {
                // Rounding to whole percent means a drop must reach a full rounded step to reset
                // the run.
                var factor = Math.Round(stats.Factor);

                //Adjust current value of the Standard Deviation
                if (factor < previous)
                {
                    previous = factor;
                    lockPrevious = false;
                    i = 0;

                    continue;
                }

                i++;

                var sample = stats.Sample.Select(s => s.Front.Fz.KilogramsForce)
                                  .ToList();

                // Negative minimum and mean readings are clamped to zero before the thresholds are
                // tested.
                var min = sample.Min() < 0 ? 0 : sample.Min();
                var avg = sample.Average() < 0 ? 0 : sample.Average();

                // A chunk with minimum above 5 kgf or mean above 10 kgf counts as loaded, which
                // clears the lock but keeps the count.
                if ((min > MinForce) || (avg > MinAvgForce))
                {
                    previous = factor;
                    lockPrevious = false;

                    continue;
                }

                //Not enough of samples to consider those being on the ground
                if (i < 3)
                {
                    previous = factor;

                    continue;
                }

                //We identify that it is lift off
                if (lockPrevious)
                    continue;

                // With three low chunks at factors 3, 4 and 5, i reaches 3 on the third, so its
                // time is added. Resetting i and locking stops the following low chunks from
                // adding more times.
                result.Add(stats.Time);
                i = 0;
                lockPrevious = true;
            }

            return result;
        }

        /// <summary>
        /// n counts the samples in the first 100 ms after the first sample's time. It is at least
        /// 1, and it equals the whole count when all samples fall inside that window.
        /// </summary>
        private static List<StdDevResult> GetStandardDeviation(IReadOnlyList<SynchronizedDualForceSample> samples, TimeSpan contactTime)
        {
            var n = 0;
            var startTime = samples.First()
                                   .Time;

            foreach (var s in samples)
            {
                if (s.Time >= startTime + RequiredIntervalForLoad)
                    break;

                n++;
            }

            //Last sample is a contact, we care about all of the previous ones
            var relevant = samples.Where(s => s.Time < contactTime)
                                  .Chunk(n);

            var result = new List<StdDevResult>();

            foreach (var r in relevant)
            {
                var forces = r.Select(s => s.Front.Fz.KilogramsForce)
                              .ToArray();

                var std = MathNet.Numerics.Statistics.ArrayStatistics.StandardDeviation(forces);
                var avg = MathNet.Numerics.Statistics.ArrayStatistics.Mean(forces);
                // The ratio is scaled to a percent, so a standard deviation of 2 over a mean of 40
                // gives a factor of 5.
                var percent = (std / avg) * 100;
                result.Add(new StdDevResult(r.First()
                                             .Time,
                    percent,
                    r));
            }

            return result;
        }
    }
}
