/*
 * Dual plate layout that adds total-area rectangles for the left and right sensors alongside the
 * single total area.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MelraLin.Collect.Core.SensorPlate;

public interface IDualSensorPlateLayout : ISensorPlateLayout
{
    SIRectangle LeftSensorTotalAreaRect { get; }
    SIRectangle RightSensorTotalAreaRect { get; }
}
