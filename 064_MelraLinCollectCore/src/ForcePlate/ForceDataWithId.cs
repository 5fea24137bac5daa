/*
 * Wraps a ForceData sample with its force plate identifier and layout id, passing all three to the
 * base record.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect;

namespace MelraLin.Collect.Core.ForcePlate;

public sealed record ForceDataWithId
    : ForcePlateDataId<ForceData>
{
    public ForceDataWithId(ForceData data, ForcePlateIdentifier deviceId, string layoutId)
        : base(data, deviceId, layoutId)
    {
    }
}
