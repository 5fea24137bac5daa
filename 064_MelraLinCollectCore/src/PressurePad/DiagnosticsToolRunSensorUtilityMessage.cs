/*
 * Message carrying an optional calibration output directory, which stays null until it is set.
 */
namespace MelraLin.Collect.Core.PressurePad;

public sealed class DiagnosticsToolRunSensorUtilityMessage
{
    public string? CalibrationOutputDir { get; set; }
}
