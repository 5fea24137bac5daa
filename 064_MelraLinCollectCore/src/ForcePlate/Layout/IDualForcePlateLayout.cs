using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MelraLin.Collect.Core.ForcePlate.Layout;

/// <summary>
/// Two plates side by side, each with its own sensor area inside the total area.
/// </summary>
public interface IDualForcePlateLayout : IForcePlateLayout
{
    SIRectangle RightSensorTotalAreaRect { get; }
    SIRectangle LeftSensorTotalAreaRect { get; }
}
