/*
 * Choices for after an import; RememberAndSkip, value 0, is the default.
 */
namespace MotionCatalyst.Settings.Program
{
    public enum PostImportAction
    {
        RememberAndSkip,
        MoveToImportedFolder,
        Delete,
    }
}
