/*
 * Checks how LoggingService sets up logging for each LogServiceType: Broker loggers write to
 * whatever Serilog.Log.Logger holds when they write, SerilogService writes a main and an error log
 * file, ConsoleOnly writes to standard output, and None and Window throw at construction. Each
 * test gets its own temporary folder, and Dispose closes the global Serilog logger before deleting
 * that folder, so file sinks are closed before their folder goes.
 */
using MotionCatalyst.Logging;
using Serilog.Core;
using Serilog.Events;
using Xunit;

namespace MotionCatalyst.Tests.Logging
{
    /// <summary>
    /// Set-up of the log service per service type. The service type decides global state (the
    /// Serilog logger, the console), so these tests run one after another, and apart from the
    /// other test classes, which log through the same global logger.
    /// </summary>
    [CollectionDefinition(nameof(LoggingServiceTests), DisableParallelization = true)]
    [Collection(nameof(LoggingServiceTests))]
    public sealed class LoggingServiceTests : IDisposable
    {
        /// <summary>
        /// Created once per test, since xUnit makes a new instance of the class for every test.
        /// </summary>
        private readonly DirectoryInfo _dir = Directory.CreateTempSubdirectory("mc-logging-");

        public void Dispose()
        {
            Serilog.Log.CloseAndFlush();
            _dir.Delete(true);
        }

        /// <summary>
        /// Keeps every event it receives, so a test can inspect its level, message, properties and
        /// exception.
        /// </summary>
        private sealed class CollectingSink : ILogEventSink
        {
            public List<LogEvent> Events { get; } = new();
            public void Emit(LogEvent logEvent) => Events.Add(logEvent);
        }

        [Fact]
        public void Broker_loggers_made_before_the_Serilog_set_up_write_to_the_logger_set_up_later()
        {
            // The logger is made before the global logger is replaced below; the test expects it
            // to write to the replacement all the same.
            var early = new LoggingService(LoggingService.LogServiceType.Broker).CreateLogger("Startup");

            var sink = new CollectingSink();
            // With the minimum level at Debug the test expects the Trace call below to be dropped,
            // leaving exactly one event in the sink.
            Serilog.Log.Logger = new Serilog.LoggerConfiguration().MinimumLevel.Debug().WriteTo.Sink(sink).CreateLogger();
            early.Error(new InvalidOperationException("boom"), "startup failed");
            early.Trace("below the minimum level");

            var logged = Assert.Single(sink.Events);
            Assert.Equal(LogEventLevel.Error, logged.Level);
            Assert.Contains("startup failed", logged.RenderMessage());
            // Serilog renders a string property value in quotes, hence the escaped quotes around
            // the category name.
            Assert.Equal("\"Startup\"", logged.Properties["SourceContext"].ToString());
            Assert.IsType<InvalidOperationException>(logged.Exception);
        }

        [Fact]
        public void SerilogService_writes_the_log_files_into_the_logs_folder()
        {
            var logs = _dir.CreateSubdirectory("logs");
            var service = new LoggingService(LoggingService.LogServiceType.SerilogService, logs, _dir.CreateSubdirectory("settings"));
            var logger = service.CreateLogger("Model");

            logger.Info("an info line");
            logger.Error("an error line");
            // Closes and flushes the file sinks so both files are complete before they are read.
            Serilog.Log.CloseAndFlush();

            var main = File.ReadAllText(Path.Combine(logs.FullName, "log.txt"));
            var errors = File.ReadAllText(Path.Combine(logs.FullName, "log_error.txt"));
            Assert.Contains("an info line", main);
            Assert.Contains("an error line", main);
            Assert.Contains("Model", main);
            Assert.Contains("an error line", errors);
            Assert.DoesNotContain("an info line", errors);
        }

        [Fact]
        public void ConsoleOnly_writes_each_message_to_standard_output()
        {
            var service = new LoggingService(LoggingService.LogServiceType.ConsoleOnly);
            var output = new StringWriter();
            var previous = Console.Out;
            // Console.Out is restored in the finally block, so a failing call cannot leave later
            // output going into the StringWriter.
            Console.SetOut(output);
            try
            {
                // The braces in the message and in the exception text are expected to appear as
                // written, not to be read as placeholders.
                service.CreateLogger("Tool").Warn("braces {kept} as written");
                service.CreateLogger("Tool").Error(new FormatException("unexpected {token}"), "parse failed");
            }
            finally
            {
                Console.SetOut(previous);
            }

            Assert.Contains("WARN", output.ToString());
            Assert.Contains("braces {kept} as written", output.ToString());
            Assert.Contains("unexpected {token}", output.ToString());
        }

        [Theory]
        [InlineData(LoggingService.LogServiceType.None)]
        [InlineData(LoggingService.LogServiceType.Window)]
        public void Types_without_a_logger_fail_at_construction(LoggingService.LogServiceType type)
        {
            Assert.Throws<NotImplementedException>(() => new LoggingService(type));
        }
    }
}
