using System;

namespace MelraLin.Utils.Utils
{
    /// <summary>
    /// Accepts each int that is smaller than or equal to the last accepted one.
    /// </summary>
    public sealed class MonotonicCheckerDecreasingInt : MonotonicChecker<int>
    {
        protected override bool IsInOrder(int comparison) => comparison <= 0;

        protected override string OrderDescription => "decreasing";
    }
}
