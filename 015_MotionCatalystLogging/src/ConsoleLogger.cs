/*
 * Overrides SimpleLogger's output step to write each composite-format message and its arguments to
 * standard output.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace MotionCatalyst.Logging;

public sealed class ConsoleLogger : SimpleLogger
{

    #region Protected Methods

    protected override void Log(string format, params object[] args)
    {
        Console.WriteLine(format, args);
    }
    #endregion

}
