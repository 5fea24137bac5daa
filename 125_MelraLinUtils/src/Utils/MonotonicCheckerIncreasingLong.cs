using System;

namespace MelraLin.Utils.Utils
{
    /// <summary>
    /// Accepts each long that is greater than or equal to the last accepted one.
    /// </summary>
    public sealed class MonotonicCheckerIncreasingLong : MonotonicChecker<long>
    {
        protected override bool IsInOrder(int comparison) => comparison >= 0;

        protected override string OrderDescription => "increasing";
    }
}
