/*
 * Overrides SimpleLogger's output step with an empty body, so messages reaching it are discarded.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace MotionCatalyst.Logging;

public sealed class DebugLogger : SimpleLogger
{

    #region Protected Methods

    protected override void Log(string format, params object[] args)
    {
    }
    #endregion

}
