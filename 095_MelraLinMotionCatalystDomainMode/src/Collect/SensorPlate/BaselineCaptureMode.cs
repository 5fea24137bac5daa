/*
 * Sensor plate baseline capture modes with explicit values: None 0, Auto 1, Manual 2.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate
{
    public enum BaselineCaptureMode
    {
        None = 0,
        Auto = 1,
        Manual = 2,
    }    
}
