/*
 * Builds the process-wide Serilog pipeline and routes the MelraLin logging facade into it.
 * ConfigureLogging forwards to ConfigureFromCode, which assigns the global Serilog.Log.Logger with
 * a main rolling file, an error file, a PerfProfile file and a console sink, then installs
 * SharedLoggerFactoryAdapter. ReconfigureForSecondInstance later replaces the global logger with a
 * smaller pipeline that writes to fixed _secondary files. Both configurations share the size and
 * retention constants and the output templates below.
 */
using System.IO;
using Humanizer;
using MelraLin.Logging.Simple;
using MotionCatalyst.Logging.Serilog.Sinks;
using Serilog;
using Serilog.Events;
using ILogger = Serilog.ILogger;

namespace MotionCatalyst.Logging.Serilog;

/// <summary>
/// Serilog-based implementation of ILogConfigurationService
/// Handles both file-based and code-based configuration
/// </summary>
public sealed class SerilogConfigurationService : ILogConfigurationService
{
    // Roll at 5 MiB; retain 100 files per prefix (about 500MB max)
    private static readonly long MainLogFileSizeBytes
        = (long)5.Megabytes().Bytes;

    // Roll at 15 MiB; retain 14 files per prefix
    private static readonly long OtherLogFileSizeBytes
        = (long)15.Megabytes().Bytes;

    /// <summary>
    /// Main files roll at 5 MiB, that is 5 x 1024 x 1024 = 5,242,880 bytes, and keep 100 files. The
    /// error and PerfProfile files roll at 15,728,640 bytes and keep 14.
    /// </summary>
    private const int MainLogRetainedFiles = 100;
    private const int OtherLogRetainedFiles = 14;

    #region Output templates constants

    /// <summary>
    /// Pipe-separated file layout: a millisecond timestamp, then LevelShort left-aligned in five
    /// characters, then ThreadId and SourceContext right-aligned in ten. Message, exception and
    /// ExceptionData follow, and a closing pipe ends the line.
    /// </summary>
    private const string MainOutputTemplate
        = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff}|{LevelShort,-5}|{ThreadId,10}|{SourceContext,10}"
          + "|{Message}|{Exception}{ExceptionData}|{NewLine}";

    /// <summary>
    /// Only the secondary configuration's error file uses this template, and its text matches
    /// MainOutputTemplate.
    /// </summary>
    private const string SecondaryOutputTemplate
        = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff}|{LevelShort,-5}|{ThreadId,10}|{SourceContext,10}"
          + "|{Message}|{Exception}{ExceptionData}|{NewLine}";

    /// <summary>
    /// Console lines omit the date and ThreadId and separate fields with spaces.
    /// </summary>
    private const string ConsoleOutputTemplate
        = "{Timestamp:HH:mm:ss.fff} {LevelShort,-5}{SourceContext,10} {Message}{Exception}{ExceptionData}{NewLine}";

    #endregion

    /// <summary>As described in <see cref="ILogConfigurationService.ConfigureLogging"/></summary>
    public void ConfigureLogging(
        DirectoryInfo logsPath,
        DirectoryInfo settingsPath,
        bool          isFirstInstance = true)
        => this.ConfigureFromCode(logsPath, isFirstInstance);

    /// <summary>
    /// With isFirstInstance true, the files are log.txt, log_error.txt and log_perfprofile.txt.
    /// Otherwise the process id is appended, so process 4120 writes log_4120.txt and concurrent
    /// instances keep separate files.
    /// </summary>
    private void ConfigureFromCode(DirectoryInfo logsPath, bool isFirstInstance)
    {
        string finalLogSuffix = isFirstInstance
                                    ? ""
                                    : $"_{Environment.ProcessId}";

        // Log.Logger must be assigned before the adapter below, because each
        // SharedLoggerFactoryAdapter.Logger reads it in its constructor. The Debug minimum drops
        // Verbose except for source contexts under PerfProfile, so SerilogISCLogger.Trace returns
        // early everywhere else. The error sub-logger keeps Error and Fatal, and the PerfProfile
        // sub-logger keeps any SourceContext containing PerfProfile. The console sink adds no
        // limit beyond the minimum and the override.
        global::Serilog.Log.Logger = new LoggerConfiguration()
           .MinimumLevel
           .Debug()
           .MinimumLevel
           .Override("PerfProfile", LogEventLevel.Verbose)
           .Enrich
           .FromLogContext()
           .Enrich
           .WithThreadId()
           .Enrich
           .WithMachineName()
           .Enrich
           .With<ExceptionDataEnricher>()
           .Enrich
           .With<LevelShortEnricher>()
           .WriteTo
           .DailyRollingFile(
                path: Path.Combine(logsPath.FullName, $"log{finalLogSuffix}.txt"),
                outputTemplate: MainOutputTemplate,
                fileSizeLimitBytes: MainLogFileSizeBytes,
                retainedFileCountLimit: MainLogRetainedFiles)
           .WriteTo
           .Logger(lc =>
                       lc.Filter
                         .ByIncludingOnly(evt => evt.Level >= LogEventLevel.Error)
                         .WriteTo
                         .DailyRollingFile(
                              path:
                              Path.Combine(logsPath.FullName, $"log_error{finalLogSuffix}.txt"),
                              outputTemplate: MainOutputTemplate,
                              fileSizeLimitBytes: OtherLogFileSizeBytes,
                              retainedFileCountLimit: OtherLogRetainedFiles))
           .WriteTo
           .Logger(lc =>
                       lc.Filter
                         .ByIncludingOnly(evt
                                              => evt.Properties.ContainsKey(
                                                     "SourceContext")
                                              && evt.Properties["SourceContext"]
                                                    .ToString()
                                                    .Contains("PerfProfile"))
                         .WriteTo
                         .DailyRollingFile(
                              path:
                              Path.Combine(
                                  logsPath.FullName,
                                  $"log_perfprofile{finalLogSuffix}.txt"),
                              outputTemplate: MainOutputTemplate,
                              fileSizeLimitBytes: OtherLogFileSizeBytes,
                              retainedFileCountLimit: OtherLogRetainedFiles))
           .WriteTo
#pragma warning disable CA1416
           .Console(
                restrictedToMinimumLevel: LogEventLevel.Verbose,
                outputTemplate: ConsoleOutputTemplate)
#pragma warning restore CA1416
           .CreateLogger();

        // Adapter loggers wrap SerilogISCLogger instances built on the logger just assigned, so
        // facade messages reach the same sinks.
        MelraLin.Logging.LogManager.Adapter
            = new SharedLoggerFactoryAdapter(
                MelraLin.Logging.LogLevel.All,
                showDateTime: false,
                showLogName: true,
                showLevel: false,
                dateTimeFormat: null
            );
    }

    /// <summary>As described in <see cref="ILogConfigurationService.ReconfigureForSecondInstance"/></summary>
    public void ReconfigureForSecondInstance(
        DirectoryInfo logsPath,
        DirectoryInfo settingsPath)
    {
        // Reduced pipeline: fixed _secondary file names instead of a process id, NHibernate and
        // NHibernate.SQL raised to Error, and no PerfProfile file or console sink. Only loggers
        // created from Log.Logger afterwards use it; existing SerilogISCLogger and adapter loggers
        // keep the logger they were given. If building throws, the assignment never happens and
        // the previous Log.Logger stays in place.
        try
        {
            const string logSuffix = "_secondary";

            global::Serilog.Log.Logger = new LoggerConfiguration()
                        .MinimumLevel
                        .Debug()
                        .MinimumLevel
                        .Override("NHibernate", LogEventLevel.Error)
                        .MinimumLevel
                        .Override("NHibernate.SQL", LogEventLevel.Error)
                        .MinimumLevel
                        .Override("PerfProfile", LogEventLevel.Verbose)
                        .Enrich
                        .FromLogContext()
                        .Enrich
                        .WithThreadId()
                        .Enrich
                        .WithMachineName()
                        .Enrich
                        .With<ExceptionDataEnricher>()
                        .Enrich
                        .With<LevelShortEnricher>()
                        .WriteTo
                        .DailyRollingFile(
                             path:
                             Path.Combine(
                                 logsPath.FullName,
                                 $"log{logSuffix}.txt"),
                             outputTemplate: MainOutputTemplate,
                             fileSizeLimitBytes: MainLogFileSizeBytes,
                             retainedFileCountLimit: MainLogRetainedFiles)
                        .WriteTo
                        .Logger(lc =>
                                    lc.Filter
                                      .ByIncludingOnly(evt
                                                           => evt.Level
                                                           >= LogEventLevel.Error)
                                      .WriteTo.DailyRollingFile(
                                           path:
                                           Path.Combine(
                                               logsPath.FullName,
                                               $"log_error{logSuffix}.txt"),
                                           outputTemplate: SecondaryOutputTemplate,
                                           fileSizeLimitBytes: OtherLogFileSizeBytes,
                                           retainedFileCountLimit: OtherLogRetainedFiles))
                        .CreateLogger();
        }
        catch (Exception e)
        {
            // The console is used here because the logging pipeline itself is what failed to
            // build.
            Console.WriteLine("Failed to reconfigure logging for second instance: "
                            + e.Message);
        }
    }
}
