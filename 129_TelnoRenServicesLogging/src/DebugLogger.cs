/*
 * Overrides Log with an empty body, so every message given to this logger is dropped.
 */
namespace TelnoRen.Services.Logging
{
    public class DebugLogger : SimpleLogger
    {
        protected override void Log(string format, params object[] args)
        {
        }
    }
}
