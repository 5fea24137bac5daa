/*
 * Locates five time points, Q, R, S, T and U, on the total forward torque curve of an
 * AngularMomentumView. The constructor builds raw and smoothed AnalyzeInfo1D series and takes S as
 * the raw maximum. It then brackets R and T each between a pair of zero crossings on either side
 * of S, and searches the smoothed series for Q before R and U after T. Any step that finds nothing
 * returns early and leaves Successful false. Analyze hands out the instance only when every step
 * succeeded.
 */
using System;
using System.Collections.Generic;
using TelnoRen.Common;
using System.Windows;
using TelnoRen.Common.Units;
using TelnoRen.DALRETIX.Common;
using TelnoRen.Model.DataComputation.DataViews;
using TelnoRen.Services.Logging;

namespace TelnoRen.DALRETIX.Analysis
{
    public class AnalyzeQRSTU
    {
        /// <summary>
        /// Forwards torque data.
        /// </summary>
        private readonly IList<AnalyzeInfo1D> m_FztData;

        /// <summary>
        /// Smoothed forwards torque data.
        /// </summary>
        private readonly IList<AnalyzeInfo1D> m_FztDataSmoothed;
        /// <summary>
        /// Set only in the constructor: S, R and T come from the raw series, Q and U from the
        /// smoothed one.
        /// </summary>
        private readonly AnalyzeInfo1D m_Q;
        private readonly AnalyzeInfo1D m_R;
        private readonly AnalyzeInfo1D m_S;
        private readonly AnalyzeInfo1D m_T;
        private readonly AnalyzeInfo1D m_U;

        public bool Successful { get; private set; }

        public TimeSpan Q { get { return m_Q.Time; } }
        public TimeSpan R { get { return m_R.Time; } }
        public TimeSpan S { get { return m_S.Time; } }
        public TimeSpan T { get { return m_T.Time; } }
        public TimeSpan U { get { return m_U.Time; } }

        /// <summary>
        /// Private, so instances exist only through Analyze, which discards unsuccessful ones. A
        /// returned object therefore has all five points set behind the Q..U properties.
        /// </summary>
        private AnalyzeQRSTU(AngularMomentumView data)
            {
            var points = DataVectorHelper.ToPoints(data.FZTotal);

            var smoothPoints = Numerics.SmoothBySavitzkyGolay(points, 11);

            var smoothSamples = TimeSampleHelper.ToTimeSamples(smoothPoints);

            var unit = SIUnits.Parse(data.FZTotal.FirstElement.Unit);
            m_FztData = AnalysisHelper.CalculateAnalysisData(TimeSampleHelper.ToTimeSamples(points), unit);
            m_FztDataSmoothed = AnalysisHelper.CalculateAnalysisData(smoothSamples, unit);

            try {
                m_S = Numerics.FindMax(m_FztData);
                if (m_S == null) {
                    Log.DALRETIX.Debug("Could not find S.");
                    return;
                    }

                var crossPoints = Numerics.FindZeroCrosspoints(m_FztData);
                if (crossPoints == null || crossPoints.Count == 0) {
                    return;
                    }

                // The crossing found before S, and then the one before that, enclose the window
                // for R. The same pattern after S encloses the window for T.
                var crossPointBeforeR = Numerics.FindZeroCrosspointBefore(crossPoints, m_S.Time);
                if (crossPointBeforeR == null) {
                    Log.DALRETIX.Debug("Could not find zero cross point after R.");
                    return;
                    }

                var crossPointBeforeR2 = Numerics.FindZeroCrosspointBefore(crossPoints, crossPointBeforeR.Time);
                if (crossPointBeforeR2 == null) {
                    Log.DALRETIX.Debug("Could not find zero cross point before R.");
                    return;
                    }

                var crossPointAfterT = Numerics.FindCrosspointAfter(crossPoints, m_S.Time);
                if (crossPointAfterT == null) {
                    Log.DALRETIX.Debug("Could not find zero cross point before T.");
                    return;
                    }

                var crossPointAfterT2 = Numerics.FindCrosspointAfter(crossPoints, crossPointAfterT.Time);
                if (crossPointAfterT2 == null) {
                    Log.DALRETIX.Debug("Could not find zero cross point after T.");
                    return;
                    }

                // A null from FindMin surfaces at the .Time access below and ends in the catch
                // block's AnalysisException.
                m_R = Numerics.FindMin(m_FztData, crossPointBeforeR2.Time, crossPointBeforeR.Time);
                m_T = Numerics.FindMin(m_FztData, crossPointAfterT.Time, crossPointAfterT2.Time);
                m_Q = Numerics.FindLocalTopBefore(m_FztDataSmoothed, m_R.Time);
                m_U = Numerics.FindLocalTopAfter(m_FztDataSmoothed, m_T.Time);

                if (m_Q == null) {
                    Log.DALRETIX.Debug("Could not find Q!");
                    return;
                    }
                if (m_U == null) {
                    Log.DALRETIX.Debug("Could not find U!");
                    return;
                    }

                Successful = true;
                }
            catch (Exception e) {
                throw new AnalysisException("Could not compute QRSTU! " + e);
                }
            }

        /// <summary>
        /// Returns null when a point is missing. Exceptions from the constructor still propagate as
        /// AnalysisException.
        /// </summary>
        public static AnalyzeQRSTU Analyze(AngularMomentumView data) {
            var retval = new AnalyzeQRSTU(data);
            if (retval.Successful) {
                return retval;
                }

            return null;
            }
        }
}
