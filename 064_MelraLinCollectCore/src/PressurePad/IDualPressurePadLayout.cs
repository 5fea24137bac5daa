/*
 * Layout contract for a dual pressure pad that combines the dual sensor plate and pressure pad
 * layouts and adds a sensitive-area rectangle for each of the left and right pads.
 */
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MelraLin.Collect.Core.PressurePad;

public interface IDualPressurePadLayout : IDualSensorPlateLayout, IPressurePadLayout
{
    SIRectangle LeftPadSensitiveAreaRect { get; }
    SIRectangle RightPadSensitiveAreaRect { get; }

}
