using MelraLin.Logging;
using MelraLin.Logging.Simple;
using ILogger = Serilog.ILogger;

namespace MotionCatalyst.Logging.Serilog;

/// <summary>
/// Factory for creating Serilog-backed ISCLogger instances.
/// </summary>
public sealed class SerilogISCLoggerFactory : ISCLoggerFactory
{
    private readonly ILogger _rootLogger;

    /// <summary>
    /// Every logger this factory creates shares the root logger; only the SourceContext differs
    /// between them.
    /// </summary>
    public SerilogISCLoggerFactory(ILogger rootLogger)
    {
        ArgumentNullException.ThrowIfNull(rootLogger, nameof(rootLogger));
        this._rootLogger = rootLogger;
    }

    /// <summary>
    /// Creates a new ISCLogger instance for the specified name.
    /// </summary>
    public ISCLogger CreateLogger(string loggerName)
        => new SerilogISCLogger(_rootLogger, loggerName);
}
