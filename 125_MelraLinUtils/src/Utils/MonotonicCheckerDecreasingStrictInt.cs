using System;

namespace MelraLin.Utils.Utils
{
    /// <summary>
    /// Accepts each int that is strictly smaller than the last accepted one.
    /// </summary>
    public sealed class MonotonicCheckerDecreasingStrictInt : MonotonicChecker<int>
    {
        protected override bool IsInOrder(int comparison) => comparison < 0;

        protected override string OrderDescription => "strictly decreasing";
    }
}
