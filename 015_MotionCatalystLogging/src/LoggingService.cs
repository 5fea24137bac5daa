using System;
using System.IO;
using MotionCatalyst.Logging.Serilog;
using Splat;

namespace MotionCatalyst.Logging;

/// <summary>
/// Creates loggers of one kind chosen at construction, and on construction also configures that
/// kind and registers a Splat bridge, so constructing it has global side effects.
/// </summary>
public sealed class LoggingService : ISCLoggerFactory
{
    /*
     * * * * * * * * * * * * * * * * * * * *
     *
     * Nested Types
     *
     * * * * * * * * * * * * * * * * * * * *
     */

    public enum LogServiceType
    {
        None,
        Serilog,
        Debug,
        Console,
        Window,

        /// <summary>
        /// For the start of the program, before the log folders are known: its loggers hand each
        /// event to the Serilog logger that is current when the event is written, so loggers made
        /// now write to the files that a later Serilog set-up opens (and nowhere before that).
        /// </summary>
        Broker,

        /// <summary>
        /// Console tools: every logger writes to standard output only.
        /// </summary>
        ConsoleOnly = Console,

        /// <summary>
        /// Serilog set up by the configuration service with the given log and settings folders.
        /// </summary>
        SerilogService = Serilog,
    }

    /*
     * * * * * * * * * * * * * * * * * * * *
     *
     * Public Constructors
     *
     * * * * * * * * * * * * * * * * * * * *
     */

    /// <summary>
    /// For the types that need no folders: Broker, ConsoleOnly (Console) and Debug.
    /// </summary>
    public LoggingService(LogServiceType logServiceType)
    : this(logServiceType, null, null)
    {
    }

    public LoggingService(LogServiceType logServiceType, DirectoryInfo? logsPath, DirectoryInfo? settingsDirectoryInfo)
    : this(logServiceType, new SerilogConfigurationService(), logsPath, settingsDirectoryInfo)
    {
    }

    /// <summary>
    /// Configuration runs before the Splat bridge is created because, for Serilog, CreateLogger
    /// reads the global Serilog.Log.Logger, which must already be set up.
    /// </summary>
    public LoggingService(LogServiceType logServiceType, ILogConfigurationService logConfigurationService, DirectoryInfo? logsPath, DirectoryInfo? settingsDirectoryInfo)
    {
        _logServiceType = logServiceType;
        _logConfigurationService = logConfigurationService ?? throw new ArgumentNullException(nameof(logConfigurationService));

        // Throws for an enum value outside the declared members, so an invalid type fails here and
        // not at the first CreateLogger call.
        Config(logsPath, settingsDirectoryInfo);

        // Any value for which CreateLogger throws, None and Window included, makes this
        // constructor throw here.
        SplatLoggingService splatLogger = new(CreateLogger("Splat")) { Level = LogLevel.Debug };
        // RegisterConstant replaces the process-wide Splat ILogger, so the most recently
        // constructed service wins.
        Locator.CurrentMutable.RegisterConstant<ILogger>(splatLogger);
    }

    /*
     * * * * * * * * * * * * * * * * * * * *
     *
     * Public Methods
     *
     * * * * * * * * * * * * * * * * * * * *
     */

    public ISCLogger CreateLogger(object o) => _logServiceType switch
    {
        LogServiceType.Console => new ConsoleLogger(),
        LogServiceType.Debug => new DebugLogger(),
        LogServiceType.Serilog => new SerilogISCLogger(global::Serilog.Log.Logger, o.GetType().Name),
        LogServiceType.Broker => new SerilogISCLogger(BrokerLogger, o.GetType().Name),
        LogServiceType.None or LogServiceType.Window => throw new NotImplementedException(),
        _ => throw new ArgumentOutOfRangeException(),
    };

    /// <summary>
    /// Only Console, Debug, Serilog and Broker produce a logger; the name is used only by the Serilog
    /// logger.
    /// </summary>
    public ISCLogger CreateLogger(string loggerName) => _logServiceType switch
    {
        LogServiceType.Console => new ConsoleLogger(),
        LogServiceType.Debug => new DebugLogger(),
        LogServiceType.Serilog => new SerilogISCLogger(global::Serilog.Log.Logger, loggerName),
        LogServiceType.Broker => new SerilogISCLogger(BrokerLogger, loggerName),
        LogServiceType.None or LogServiceType.Window => throw new NotImplementedException(),
        _ => throw new ArgumentException("Logger type not implemented!", nameof(loggerName)),
    };

    /*
     * * * * * * * * * * * * * * * * * * * *
     *
     * Private Methods
     *
     * * * * * * * * * * * * * * * * * * * *
     */

    private void Config(DirectoryInfo? logsPath, DirectoryInfo? settingsDirectoryInfo)
    {
        switch (_logServiceType)
        {
            case LogServiceType.Serilog:
                // The true flag is passed only for the Serilog type; the other types need no
                // configuration step.
                _logConfigurationService.ConfigureLogging(logsPath, settingsDirectoryInfo, true);
                break;
            // These types need no setup here, but None and Window still throw later in
            // CreateLogger.
            case LogServiceType.None:
            case LogServiceType.Debug:
            case LogServiceType.Console:
            case LogServiceType.Window:
            case LogServiceType.Broker:
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(_logServiceType), _logServiceType.ToString());
        }
    }

    /*
     * * * * * * * * * * * * * * * * * * * *
     *
     * Private Data Members
     *
     * * * * * * * * * * * * * * * * * * * *
     */

    private readonly LogServiceType _logServiceType;
    private readonly ILogConfigurationService _logConfigurationService;

    /// <summary>
    /// The root of the Broker loggers: a Serilog logger that lets every level through to a sink
    /// that passes the event on to the current global Serilog logger, whose own levels and
    /// filters then apply.
    /// </summary>
    private static readonly global::Serilog.ILogger BrokerLogger = new global::Serilog.LoggerConfiguration()
        .MinimumLevel.Verbose()
        .WriteTo.Sink(new ForwardToCurrentLoggerSink())
        .CreateLogger();

    private sealed class ForwardToCurrentLoggerSink : global::Serilog.Core.ILogEventSink
    {
        public void Emit(global::Serilog.Events.LogEvent logEvent) => global::Serilog.Log.Logger.Write(logEvent);
    }
}
