/*
 * Numeric result codes for a hardware calibration request, with 200 meaning OK.
 */
namespace TelnoRen.ViewModel.Dialogs.SensorPlateConfiguration
{
    public enum HardwareCalibrationRequestReturnCode
    {
        OK = 200,
        Error = 100,
        ErrorInvalidParameters = 101,
    }
}
