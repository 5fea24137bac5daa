namespace TelnoRen.ViewModel.Dialogs.SensorPlateConfiguration;

/// <summary>
/// Explicit value 1 leaves zero unused, so a default HardwareType matches no named kind.
/// </summary>
public enum HardwareType
{
    MotionPlate = 1,
    // 071 PressurePadCalibrationVM's name for the same calibration request kind (the older copy sends MotionPlate).
    Sensora = MotionPlate,
}
