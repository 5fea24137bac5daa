/*
 * Dual force plate version that adds oriented sizes and layout identifiers for its front and back
 * force plates on top of the dual plate's internal gap.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public interface IDualForceSensorPlateVersion : IDualSensorPlateVersion
{
    OrientedSize FrontForcePlateSize { get; }
    OrientedSize BackForcePlateSize { get; }
    Guid LayoutBackForcePlateId { get; }
    Guid LayoutFrontForcePlateId { get; }
}
