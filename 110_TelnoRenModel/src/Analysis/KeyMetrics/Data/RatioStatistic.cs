/*
 * Statistic holding a result together with the numerator and denominator statistics it relates;
 * the constructor only stores them and computes nothing, so callers supply the result.
 */
using System.Diagnostics.CodeAnalysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;

namespace TelnoRen.Model.Analysis.KeyMetrics.Data
{
    public sealed class RatioStatistic : BaseStatistic
    {
        public BaseStatistic Numerator { get; }
        public BaseStatistic Denominator { get; }

        public RatioStatistic(object result, AnalysisResultTypeEnum type, BaseStatistic numerator, BaseStatistic denominator)
            : base(result, type)
        {
            Numerator = numerator;
            Denominator = denominator;
        }
    }
}
