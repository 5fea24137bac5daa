/*
 * Lifecycle states of a pressure pad device; Failed shares Error's value, so the two names compare
 * equal.
 */
namespace MelraLin.Collect.Core.PressurePad;

public enum PPDeviceState
{
    NotInitialized,
    Initializing,
    Idle,
    ZeroSetting,
    Measuring,
    Error,
    // 021 Dialogs/SensorPlateConfiguration/SensorPlateConfigurationDialogVM's name (alias).
    Failed = Error
}
