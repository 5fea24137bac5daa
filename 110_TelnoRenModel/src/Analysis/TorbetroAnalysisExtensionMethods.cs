/*
 * Converts the output of the SwingAnalysisNet analysis into a list of unit-typed per-sample
 * results. Index i of the result arrays becomes one result stamped with timestamps[i]. Front and
 * rear force and moment components become ForceSample values in newtons and newton-metres.
 * Centre-of-pressure pairs are read as metres, and aggregate vectors become Xyz values; the
 * remaining scalars are passed through unchanged.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Force;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using UnitsNet;


namespace TelnoRen.Model.Analysis
{
    public static class TorbetroAnalysisExtensionMethods
    {
        public static List<TorbetroForceAnalysisResult> ToForceAnalysisResult(this SwingAnalysisNet.Results results, List<TimeSpan> timestamps)
        {
            // Each result needs exactly one timestamp, so the sample count and timestamp count
            // must match or the conversion throws before building anything.
            if (results.forceDataPivoted.Length != timestamps.Count)
            {
                throw new ArgumentException($"SwingAnalysisExtensionMethods.ToForceAnalysisResults(): Length mismatch, there are {results.forceDataPivoted.Length} analysis results and {timestamps.Count} time stamps");
            }

            var ret = new List<TorbetroForceAnalysisResult>();
            var timestampsArr = timestamps.ToArray();
            for (var i = 0; i < results.forceDataPivoted.Length; i++)
            {
                var analysisResults = results.forceDataPivoted[i];
                // Fields with the Front suffix fill the front sample and those with the Rear
                // suffix fill the back sample, each stamped with the same time as the combined
                // result.
                var frontForceSample = new ForceSample(
                    Force.FromNewtons(analysisResults.FX_Front),
                    Force.FromNewtons(analysisResults.FY_Front),
                    Force.FromNewtons(analysisResults.FZ_Front),
                    Torque.FromNewtonMeters(analysisResults.MX_Front),
                    Torque.FromNewtonMeters(analysisResults.MY_Front),
                    Torque.FromNewtonMeters(analysisResults.MZ_Front),
                    timestampsArr[i]);

                var backForceSample = new ForceSample(
                    Force.FromNewtons(analysisResults.FX_Rear),
                    Force.FromNewtons(analysisResults.FY_Rear),
                    Force.FromNewtons(analysisResults.FZ_Rear),
                    Torque.FromNewtonMeters(analysisResults.MX_Rear),
                    Torque.FromNewtonMeters(analysisResults.MY_Rear),
                    Torque.FromNewtonMeters(analysisResults.MZ_Rear),
                    timestampsArr[i]);

                // Arguments are positional and must follow the constructor's order; for example,
                // swapping the Rear_COP and Front_COP lines would silently exchange the two
                // plates' pressure centres.
                var forceAnalysisResult = new TorbetroForceAnalysisResult(
                    results.COP_total[i].ToLength2D(),
                    results.Rear_COP[i].ToLength2D(),
                    results.Front_COP[i].ToLength2D(),
                    frontForceSample,
                    backForceSample,
                    results.F_total[i],
                    results.F_aggregate[i].ToXyz(),
                    results.M_aggregate[i].ToXyzTorque(),
                    results.RFD_front[i].ToXyz(),
                    results.RFD_rear[i].ToXyz(),
                    results.RFD_total[i],
                    results.stride_distance[i],
                    results.stride_width[i],
                    results.open_dist[i],
                    results.stance_angle[i],
                    results.free_moment_front[i],
                    results.free_moment_rear[i],
                    results.total_free_moment[i],
                    results.cop_vel[i].ToLength2D(),
                    results.cop_vel_total[i],
                    results.power[i],
                    timestampsArr[i]);

                ret.Add(forceAnalysisResult);
            }
            return ret;
        }

        private static Xyz<Force> ToXyz(this SwingAnalysisNet.Forces forces)
        {
            return new Xyz<Force>(Force.FromNewtons(forces.X), Force.FromNewtons(forces.Y), Force.FromNewtons(forces.Z));
        }

        /// <summary>
        /// The same Forces structure also carries moments; this variant reads its X, Y and Z as
        /// newton-metres instead of newtons.
        /// </summary>
        private static Xyz<Torque> ToXyzTorque(this SwingAnalysisNet.Forces forces)
        {
            return new Xyz<Torque>(Torque.FromNewtonMeters(forces.X), Torque.FromNewtonMeters(forces.Y), Torque.FromNewtonMeters(forces.Z));
        }

        /// <summary>
        /// COPX and COPY are taken as metres.
        /// </summary>
        private static Length2d ToLength2D(this SwingAnalysisNet.COP cop)
        {
            return Length2d.FromMeters(cop.COPX, cop.COPY);
        }
    }
}
