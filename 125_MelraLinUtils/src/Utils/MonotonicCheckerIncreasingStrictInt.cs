using System;

namespace MelraLin.Utils.Utils
{
    /// <summary>
    /// Accepts each int that is strictly greater than the last accepted one.
    /// </summary>
    public sealed class MonotonicCheckerIncreasingStrictInt : MonotonicChecker<int>
    {
        protected override bool IsInOrder(int comparison) => comparison > 0;

        protected override string OrderDescription => "strictly increasing";
    }
}
