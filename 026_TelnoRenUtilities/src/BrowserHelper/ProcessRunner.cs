/*
 * Default process runner that forwards both overloads to ProcessExtensions.Start, passing an empty
 * argument string when none is given.
 */
using TelnoRen.Utilities.Processes;

namespace TelnoRen.Utilities.BrowserHelper
{
    internal sealed class ProcessRunner : IProcessRunner
    {
        public void Start(string fileName)
            => global::TelnoRen.Utilities.Processes.ProcessExtensions.Start(fileName, "");

        public void Start(string fileName, string arguments)
            => global::TelnoRen.Utilities.Processes.ProcessExtensions.Start(fileName, arguments);
    }
}
