/*
 * Export subfolder choices; None, value 0, is the default.
 */
namespace MotionCatalyst.Settings.Program
{
    public enum AutoExportSubfolderOption
    {
        None,
        ByDate,
        ByRecordingName,
        ByDateAndRecordingName,
    }
}
