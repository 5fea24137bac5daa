using System;

namespace MelraLin.Utils.Utils
{
    /// <summary>
    /// Accepts each long that is strictly greater than the last accepted one.
    /// </summary>
    public sealed class MonotonicCheckerIncreasingStrictLong : MonotonicChecker<long>
    {
        protected override bool IsInOrder(int comparison) => comparison > 0;

        protected override string OrderDescription => "strictly increasing";
    }
}
