// Stand-in for CliFx: an error a command reports; the application prints the message and exits with ExitCode.
using System;

namespace CliFx
{
    public class CommandException : Exception
    {
        public CommandException(string message, int exitCode = 1, bool showHelp = false, Exception innerException = null)
            : base(message, innerException)
        {
            ExitCode = exitCode;
            ShowHelp = showHelp;
        }

        public int ExitCode { get; }

        public bool ShowHelp { get; }
    }
}
