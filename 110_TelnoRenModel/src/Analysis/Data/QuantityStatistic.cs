/*
 * Statistic that holds a UnitsNet quantity and hands equality, hashing and text output all to that
 * quantity.
 */
using TelnoRen.Model.Interfaces.Analysis.Data;
using UnitsNet;

namespace TelnoRen.Model.Analysis.Data
{
    public sealed class QuantityStatistic : BaseStatistic
    {
        public QuantityStatistic(IQuantity result, AnalysisResultTypeEnum type) : base(result, type)
        {
            _result = result;
        }

        public override bool Equals(object? obj)
        {
            // An exact runtime type comparison keeps equality symmetric. Only the quantities are
            // compared, so two statistics with different Types but equal quantities count as
            // equal.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (QuantityStatistic)obj;
            return Equals(_result, other._result);
        }

        public override int GetHashCode() => _result.GetHashCode();

        public override string ToString() => _result?.ToString() ?? string.Empty;

        private readonly IQuantity _result;
    }
}
