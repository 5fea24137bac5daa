/*
 * Reference counter that tracks nothing: counts stay at zero and every use attempt succeeds.
 */
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering;

public sealed class DummyReferenceCounter : ReferenceCounterBase
{
    public override long Release() => 0;
    public override long Counter => 0;

    public override long Use() => 0;

    public override bool TryUse() => true;
}
