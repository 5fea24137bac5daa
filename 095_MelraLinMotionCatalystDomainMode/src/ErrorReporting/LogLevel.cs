/*
 * Log severities whose values rise from Debug (0) to Fatal (4).
 */
namespace MelraLin.MotionCatalyst.DomainModel.ErrorReporting
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error,
        Fatal
    }
}
