/*
 * Statistic that keeps the numerator and denominator statistics next to its result. The result
 * comes in already computed, and nothing here divides.
 */
using TelnoRen.Model.Interfaces.Analysis.Data;

namespace TelnoRen.Model.Analysis.Data
{
    public sealed class RatioStatistic : BaseStatistic
    {
        public RatioStatistic(
            object result,
            AnalysisResultTypeEnum type,
            BaseStatistic numerator,
            BaseStatistic denominator
        )
            : base(result, type)
        {
            this.Numerator = numerator;
            this.Denominator = denominator;
        }

        public BaseStatistic Numerator { get; }
        public BaseStatistic Denominator { get; }
    }
}
