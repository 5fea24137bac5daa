/*
 * Sensor plate arrangements; explicit values fix each member's stored number.
 */
namespace TelnoRen.Model.ProgramSettings.Hardware
{
    public enum SensorPlateLayout
    {
        Undefined = 0x00,
        SingleCentered = 0x01,
        SingleMovedAndRotated = 0x02,
        DualFacing = 0x0A,
    }
}
