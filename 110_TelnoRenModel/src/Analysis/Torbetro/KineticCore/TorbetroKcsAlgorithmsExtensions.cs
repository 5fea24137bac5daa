/*
 * Converts raw KCS analysis output into the model's typed results. Per-sample arrays are paired
 * index by index with a timestamp list to build dictionaries. Range, value and ratio results
 * become statistic objects whose sample indices are turned into times. Scalar results are wrapped
 * as UnitsNet quantities and converted to imperial units unless the unit system is Metric. Every
 * timestamped converter first checks that the sample count equals the timestamp count and throws
 * AnalysisFailedException otherwise, so timestamps must hold one entry per sample, in the same
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Types;
using KineticCore.DataTypes;
using KineticCore.Models;
using TelnoRen.Model.Analysis.Data;
using TelnoRen.Model.Interfaces.Analysis.Data;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.Model.Analysis.Torbetro.KineticCore
{
    public static class TorbetroKcsAlgorithmsExtensions
    {
        /// <summary>
        /// Builds one force triple per sample, reading X, Y and Z as newtons. For example,
        /// X[3]=1.5, Y[3]=0, Z[3]=700 with timestamps[3]=30 ms gives the entry 30 ms → (1.5 N, 0 N,
        /// 700 N).
        /// </summary>
        public static IDictionary<TimeSpan, Xyz<Force>> ToDictionaryXyzForce(this XYZ forces, List<TimeSpan> timestamps)
        {
            // The count check uses X's length; Y and Z are read at the same indices by the loop
            // below.
            if (timestamps.Count != forces.X.Length)
            {
                throw new AnalysisFailedException(
                    $"Failed to convert KCS analysis result to our result. Sample- and timestamp count mismatch: {forces.X.Length}|{timestamps.Count}");
            }

            var forcesDict = new Dictionary<TimeSpan, Xyz<Force>>(timestamps.Count);
            for (var i = 0; i < timestamps.Count; i++)
            {
                Xyz<Force> xyzForce = new Xyz<Force>(
                    Force.FromNewtons(forces.X[i]),
                    Force.FromNewtons(forces.Y[i]),
                    Force.FromNewtons(forces.Z[i]));
                
                // Dictionary.Add throws ArgumentException if two samples share a timestamp, so the
                // timestamps must be distinct.
                forcesDict.Add(timestamps[i], xyzForce);
            }

            return forcesDict;
        }

        /// <summary>
        /// Same pairing as the force converter, with values read as newton-metres.
        /// </summary>
        public static IDictionary<TimeSpan, Xyz<Torque>> ToDictionaryXyzTorque(this XYZ torques, List<TimeSpan> timestamps)
        {
            if (timestamps.Count != torques.X.Length)
            {
                throw new AnalysisFailedException(
                    $"Failed to convert KCS analysis result to our result. Sample- and timestamp count mismatch: {torques.X.Length}|{timestamps.Count}");
            }

            var forcesDict = new Dictionary<TimeSpan, Xyz<Torque>>(timestamps.Count);
            for (var i = 0; i < timestamps.Count; i++)
            {
                Xyz<Torque> xyzTorque = new Xyz<Torque>(
                    Torque.FromNewtonMeters(torques.X[i]),
                    Torque.FromNewtonMeters(torques.Y[i]),
                    Torque.FromNewtonMeters(torques.Z[i]));

                forcesDict.Add(timestamps[i], xyzTorque);
            }

            return forcesDict;
        }

        /// <summary>
        /// Although written as an extension on x, it takes y as a second array. Point i becomes
        /// Length2d.FromMeters(x[i], y[i]), keyed by timestamps[i], so both arrays must be in
        /// metres.
        /// </summary>
        public static IDictionary<TimeSpan, Length2d> ToDictionaryLength2d(this float[] x, float[] y, List<TimeSpan> timestamps)
        {
            // The check also requires y to match x in length, but the message reports only x's
            // length and the timestamp count.
            if (timestamps.Count != x.Length || x.Length != y.Length)
            {
                throw new AnalysisFailedException(
                    $"Failed to convert KCS analysis result to our result. Sample- and timestamp count mismatch: {x.Length}|{timestamps.Count}");
            }

            var forcesDict = new Dictionary<TimeSpan, Length2d>(timestamps.Count);
            for (var i = 0; i < timestamps.Count; i++)
            {
                forcesDict.Add(timestamps[i], Length2d.FromMeters(x[i], y[i]));
            }

            return forcesDict;
        }

        /// <summary>
        /// Generic form of the pairing: each element passes through selector, once per element and
        /// in index order. For example, a float array with v =&gt; Force.FromNewtons(v) yields a
        /// newton force per timestamp.
        /// </summary>
        public static IDictionary<TimeSpan, TResult> ToTimestampedDictionaryArray<TSource, TResult>(
            this TSource[] array,
            List<TimeSpan> timestamps,
            Func<TSource, TResult> selector)
        {
            if (timestamps.Count != array.Length)
            {
                throw new AnalysisFailedException(
                    $"Failed to convert KCS analysis result to our result. Sample- and timestamp count mismatch: {array.Length}|{timestamps.Count}");
            }

            var forcesDict = new Dictionary<TimeSpan, TResult>(timestamps.Count);
            for (var i = 0; i < timestamps.Count; i++)
            {
                forcesDict.Add(timestamps[i], selector(array[i]));
            }

            return forcesDict;
        }


        /// <summary>
        /// Uses the range result's own Result value as the statistic's result.
        /// </summary>
        public static RangeStatistic FromRangeResults(
            this RangeResults rangeResults,
            AnalysisResultTypeEnum type,
            List<TimeSpan> timestamps)
        {
            return FromRangeResults(rangeResults, rangeResults.Result, type, timestamps);
        }

        /// <summary>
        /// This overload takes the result object from the caller, while the range bounds and
        /// per-sample components still come from rangeResults.
        /// </summary>
        public static RangeStatistic FromRangeResults(
            this RangeResults rangeResults,
            object result,
            AnalysisResultTypeEnum type,
            List<TimeSpan> timestamps)
        {
            if (timestamps.Count != rangeResults.Component.Length)
            {
                throw new AnalysisFailedException(
                    $"Failed to convert KCS analysis result to our result. Sample- and timestamp count mismatch: {rangeResults.Component.Length}|{timestamps.Count}");
            }
            
            // Zip pairs component i with timestamp i; the lengths are equal after the check.
            // ToDictionary throws if a timestamp repeats.
            var compDict = rangeResults.Component
                .Zip(timestamps, (comp, span) => new Tuple<TimeSpan, float>(span, comp))
                .ToDictionary(t => t.Item1, tuple => tuple.Item2);

            // Start and End are sample indices that are turned into times. With timestamps 0, 10,
            // 20, 30 ms, Start 1 and End 3 give 10 ms to 30 ms. An index outside the list throws
            // ArgumentOutOfRangeException.
            return new RangeStatistic(result, type, timestamps[rangeResults.Start], timestamps[rangeResults.End], compDict);
        }
        
        public static IndexedStatistic FromValueResults(
            this ValueResults results,
            AnalysisResultTypeEnum type,
            List<TimeSpan> timestamps)
        {
            if (timestamps.Count != results.Component.Length)
            {
                throw new AnalysisFailedException($"Failed to convert KCS analysis result for type {type}. Sample- and timestamp count mismatch: {results.Component.Length}|{timestamps.Count}");
            }
            
            // Keys each component by the timestamp at the same index; a repeated timestamp makes
            // ToDictionary throw.
            var compDict = Enumerable.Range(0, timestamps.Count)
                .ToDictionary(i => timestamps[i], i => results.Component[i]);

            // Index picks the sample the value belongs to and is resolved to its timestamp, the
            // same way as range bounds.
            return new IndexedStatistic(results.Result, type, timestamps[results.Index], compDict);
        }

        /// <summary>
        /// Keeps the numerator and denominator as BaseStatistic objects beside the ratio, each
        /// tagged with its own result type.
        /// </summary>
        public static RatioStatistic FromRatioResults(
            this RatioResults results,
            AnalysisResultTypeEnum type,
            AnalysisResultTypeEnum numeratorType,
            AnalysisResultTypeEnum denominatorType)
        {
            return new RatioStatistic(results.Result, type, results.Numerator.FromBaseResult(numeratorType),
                results.Denominator.FromBaseResult(denominatorType));
        }

        public static BaseStatistic FromBaseResult(this BaseResults results, AnalysisResultTypeEnum type)
        {
            return new BaseStatistic(results.Result, type);
        }

        /// <summary>
        /// Relies on UnitsNet's explicit TimeSpan-to-Duration conversion, so 1.5 s becomes a
        /// Duration of 1.5 seconds.
        /// </summary>
        public static QuantityStatistic FromTimeSpan(
            this TimeSpan result,
            AnalysisResultTypeEnum type)
        {
            return new QuantityStatistic((Duration)result, type);
        }

        public static QuantityStatistic FromAmount(this BaseResults results, AnalysisResultTypeEnum type)
        {
            // Result is an object, and a boxed int cannot be unboxed directly to float. So an int
            // is matched first and widened, and any other value is unboxed as float.
            return results.Result is int intResult ? ((float)intResult).FromAmount(type) : ((float)results.Result).FromAmount(type);
        }

        public static QuantityStatistic FromAmount(this float result, AnalysisResultTypeEnum type)
        {
            return new QuantityStatistic(Scalar.FromAmount(result), type);
        }

        public static QuantityStatistic FromImpulseNewtonSeconds(this float result, AnalysisResultTypeEnum type)
        {
            return new QuantityStatistic(Impulse.FromNewtonSeconds(result), type);
        }

        public static QuantityStatistic FromImpulseNewtonSeconds(this BaseResults results, AnalysisResultTypeEnum type)
        {
            // Same int-or-float handling as FromAmount, keeping the value in newton-seconds with
            // no unit-system switch.
            return results.Result is int intResult ? new QuantityStatistic(Impulse.FromNewtonSeconds(intResult), type) : new QuantityStatistic(Impulse.FromNewtonSeconds((float)results.Result), type);
        }

        public static QuantityStatistic FromForceNewtons(this BaseResults results, AnalysisResultTypeEnum type, UnitSystemType unitSystemType)
        {
            // Unboxes Result as float, with no int branch, then applies the unit-system choice in
            // the float overload.
            return ((float)results.Result).FromForceNewtons(type, unitSystemType);
        }

        public static QuantityStatistic FromForceNewtons(this float result, AnalysisResultTypeEnum type, UnitSystemType unitSystemType)
        {
            var force = Force.FromNewtons(result);
            // Metric keeps newtons; any other UnitSystemType converts to pound-force, so 100 N
            // becomes about 22.48 lbf.
            return new QuantityStatistic(unitSystemType == UnitSystemType.Metric
                ? force
                : force.ToUnit(ForceUnit.PoundForce), type);
        }

        public static QuantityStatistic FromTorqueNewtonMeters(
            this BaseResults result,
            AnalysisResultTypeEnum type,
            UnitSystemType unitSystemType)
        {
            return ((float) result.Result).FromTorqueNewtonMeters(type, unitSystemType);
        }

        public static QuantityStatistic FromTorqueNewtonMeters(
            this float result,
            AnalysisResultTypeEnum type,
            UnitSystemType unitSystemType)
        {
            var torque = Torque.FromNewtonMeters(result);
            // Non-metric torque is given in pound-force feet; 10 N·m is about 7.38 lbf·ft.
            return new QuantityStatistic(unitSystemType == UnitSystemType.Metric
                ? torque
                : torque.ToUnit(TorqueUnit.PoundForceFoot), type);
        }

        public static QuantityStatistic FromLengthCentimeters(
            this float result,
            AnalysisResultTypeEnum type,
            UnitSystemType unitSystemType)
        {
            // Input is in centimetres; non-metric output is in inches, so 2.54 cm becomes 1 in.
            var length = Length.FromCentimeters(result);
            return new QuantityStatistic(unitSystemType == UnitSystemType.Metric
                ? length
                : length.ToUnit(LengthUnit.Inch), type);
        }

        public static QuantityStatistic FromForceRateNewtonsPerSecond(
            this BaseResults results,
            AnalysisResultTypeEnum type,
            UnitSystemType unitSystemType)
        {
            return ((float) results.Result).FromForceRateNewtonsPerSecond(type, unitSystemType);
        }

        public static QuantityStatistic FromForceRateNewtonsPerSecond(
            this float result,
            AnalysisResultTypeEnum type,
            UnitSystemType unitSystemType)
        {
            var forceChange = ForceChangeRate.FromNewtonsPerSecond(result);
            // Non-metric rate uses pound-force per second; 44.48 N/s becomes about 10 lbf/s.
            return new QuantityStatistic(unitSystemType == UnitSystemType.Metric
                ? forceChange
                : forceChange.ToUnit(ForceChangeRateUnit.PoundForcePerSecond), type);
        }

        public static QuantityStatistic FromSpeedCentimetersPerSecond(
            this float result,
            AnalysisResultTypeEnum type,
            UnitSystemType unitSystemType)
        {
            var speed = Speed.FromCentimetersPerSecond(result);
            return new QuantityStatistic(unitSystemType == UnitSystemType.Metric
                ? speed
                : speed.ToUnit(SpeedUnit.InchPerSecond), type);
        }

        public static QuantityStatistic FromAreaSquareCentimeters(
            this float result,
            AnalysisResultTypeEnum type,
            UnitSystemType unitSystemType)
        {
            var area = Area.FromSquareCentimeters(result);
            // Non-metric area is in square inches; 6.4516 cm² becomes 1 in².
            return new QuantityStatistic(unitSystemType == UnitSystemType.Metric
                ? area
                : area.ToUnit(AreaUnit.SquareInch), type);
        }

        public static QuantityStatistic FromGravitationalForce(
            this float result,
            AnalysisResultTypeEnum type,
            UnitSystemType unitSystemType)
        {
            // Treats the force as a weight under standard gravity: 980.665 N gives 100 kg, and
            // non-metric output converts that to about 220.46 lb.
            var mass = Mass.FromGravitationalForce(Force.FromNewtons(result));
            return new QuantityStatistic(unitSystemType == UnitSystemType.Metric
                ? mass
                : mass.ToUnit(MassUnit.Pound), type);
        }
    }
}
