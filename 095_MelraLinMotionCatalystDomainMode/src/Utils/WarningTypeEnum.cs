/*
 * Warning kinds; only SensorPlateDevice exists, value 0, also the default.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Utils
{
    public enum WarningTypeEnum
    {
        SensorPlateDevice
    }
}
