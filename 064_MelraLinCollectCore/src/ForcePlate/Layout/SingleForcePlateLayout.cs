/*
 * Layout for one force plate: the total area is stored as given, and unlike the dual and triple
 * layouts no per-plate rectangles are computed.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace MelraLin.Collect.Core.ForcePlate.Layout;
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

public sealed class SingleForcePlateLayout : IForcePlateLayout
{
    public SingleForcePlateLayout(
        Length2d totalArea)
    {
        TotalArea = totalArea;
    }

    public Length2d TotalArea { get; }
}

#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
