/*
 * In debug builds, adds listeners to WPF's data-binding, resource-dictionary and animation trace
 * sources so the debugger stops whenever a traced line contains "Error:". Each source's level is
 * widened with a bitwise OR, which keeps any levels already enabled.
 */
using System.Diagnostics;

namespace MotionCatalyst.Present;

public static class DebuggingHelpers
{
    /// <summary>
    /// Calls to this method are compiled away unless the calling build defines DEBUG.
    /// </summary>
    [Conditional("DEBUG")]
    public static void EnableBreakOnWPFProblems()
    {
        PresentationTraceSources.DataBindingSource.Listeners.Add(new BreakOnTraceMessage("Error:"));
        PresentationTraceSources.DataBindingSource.Switch.Level |= SourceLevels.Error;

        PresentationTraceSources.ResourceDictionarySource.Listeners.Add(new BreakOnTraceMessage("Error:"));
        PresentationTraceSources.ResourceDictionarySource.Switch.Level |= SourceLevels.Error;

        PresentationTraceSources.AnimationSource.Listeners.Add(new BreakOnTraceMessage("Error:"));
        PresentationTraceSources.AnimationSource.Switch.Level |= SourceLevels.Error;
    }

    private sealed class BreakOnTraceMessage : TraceListener
    {
        private readonly string _message;

        public BreakOnTraceMessage(string message)
        {
            _message = message;
        }

        /// <summary>
        /// Partial writes are ignored, so only complete lines passed to WriteLine are checked.
        /// </summary>
        public override void Write(string? message)
        {
        }

        public override void WriteLine(string? message)
        {
            if (message != null && message.Contains(_message))
                Debugger.Break();
        }
    }
}
