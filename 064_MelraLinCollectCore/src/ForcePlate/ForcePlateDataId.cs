/*
 * Pairs a force plate payload with the plate's identifier and a layout id; the V2 record fixes the
 * payload to a read-only list of force samples.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;

namespace MelraLin.Collect.Core.ForcePlate;

public abstract record ForcePlateDataId<TData>(TData Data, ForcePlateIdentifier DeviceId, string LayoutId);

public sealed record ForcePlateDataV2PlateId :
    ForcePlateDataId<IReadOnlyList<ForceSample>>
{
    public ForcePlateDataV2PlateId(
        IReadOnlyList<ForceSample> forceData,
        ForcePlateIdentifier deviceId,
        string layoutId)
        : base(forceData, deviceId, layoutId)
    {
    }
}
