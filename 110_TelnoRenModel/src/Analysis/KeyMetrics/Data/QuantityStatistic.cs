/*
 * Statistic wrapping a UnitsNet quantity, with equality, hashing and text all delegated to that
 * quantity.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using UnitsNet;

namespace TelnoRen.Model.Analysis.KeyMetrics.Data
{
    public sealed class QuantityStatistic : BaseStatistic
    {
        private readonly IQuantity _result;

        public QuantityStatistic(IQuantity result, AnalysisResultTypeEnum type) : base(result, type)
        {
            _result = result;
        }

        public override bool Equals(object obj)
        {
            // Equality needs exactly this runtime class, and then compares only the quantities,
            // not the stored Type.
            if (ReferenceEquals(null, obj) || GetType() != obj.GetType()) return false;

            var other = (QuantityStatistic)obj;
            return _result.Equals(other._result);
        }

        public override int GetHashCode()
        {
            return _result.GetHashCode();
        }

        public override string ToString()
        {
            // Gives an empty string when no quantity was stored.
            return _result?.ToString() ?? string.Empty;
        }
    }
}
