/*
 * Plate layouts with explicit numbers; DualFacing is 10, leaving a gap after 2.
 */
namespace MotionCatalyst.Settings.Hardware
{
    public enum SensorPlateLayout
    {
        Undefined = 0,
        SingleCentered = 1,
        SingleMovedAndRotated = 2,
        DualFacing = 10,
    }
}
