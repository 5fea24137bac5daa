/*
 * Record struct with value equality over layout id, name and size.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;


namespace MelraLin.Collect.Core.PressurePad;

public readonly record struct PressurePadDescriptor(
    Guid LayoutDeviceId,
    string Name,
    OrientedSize Size
);
