/*
 * Builds ISCLogger instances for the back end chosen at construction, and in log4net mode also
 * sets up log4net's configuration. The constructor records the instance as Default, runs Config,
 * then registers a Splat logger made with its own CreateLogger. For log4net, Config puts the logs
 * directory in an environment variable and writes the embedded log4net.xml to the settings
 * directory. It loads that file with a watch, or loads the embedded copy if the file is missing or
 * fails to load. It then sets the MelraLin adapter.
 */
using log4net.Config;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using TelnoRen.Services.Logging.log4net;
using Splat;
using MelraLin.Logging;

namespace TelnoRen.Services.Logging
{
    public class LoggingService : ISCLoggerFactory
    {
        private readonly LogServiceType _logServiceType;
        private readonly DirectoryInfo _logsPath;
        private readonly DirectoryInfo _settingsDirectoryInfo;

        /// <summary>
        /// Config must run before CreateLogger, because log4net loggers created first would not use
        /// the loaded configuration.
        /// </summary>
        /// <summary>
        /// The logging service the program made last (it makes one at start), for code that has none
        /// handed to it; null before any is made.
        /// </summary>
        public static LoggingService Default { get; private set; }

        /// <summary>
        /// CreateLogger("Splat") throws ArgumentException for None and Window, so constructing with
        /// either type fails here. By then Config has run and Default already points at this
        /// instance.
        /// </summary>
        public LoggingService(LogServiceType logServiceType, DirectoryInfo logsPath, DirectoryInfo settingsDirectoryInfo)
        {
            Default = this;
            _logServiceType = logServiceType;
            _logsPath = logsPath;
            _settingsDirectoryInfo = settingsDirectoryInfo;

            Config();

            var splatLogger = new SplatLoggingService(CreateLogger("Splat"))
            {
                Level = Splat.LogLevel.Debug
            };

            // RegisterConstant makes Splat hand out this single instance for ILogger.
            Splat.Locator.CurrentMutable.RegisterConstant(splatLogger, typeof(Splat.ILogger));
        }

        public enum LogServiceType
        {
            None,
            Log4net,
            Debug,
            Console,
            Window
        }

        private void Config()
        {
            switch (_logServiceType)
            {
                case LogServiceType.Log4net:
                    {
                        var logsPath = _logsPath.FullName;
                        // The Win32 call sets the variable for this process only, before either
                        // log4net configuration call below.
                        SetEnvironmentVariable("TelnoRenLogPath", logsPath);

                        var log4NetFileInfo = new FileInfo(Path.Combine(_settingsDirectoryInfo.FullName, "log4net.xml"));
                        if (!log4NetFileInfo.Directory.Exists)
                        {
                            log4NetFileInfo.Directory.Create();
                        }

                        // Attempt to write out default log4net file
                        Console.WriteLine($"LoggingService.Config: Trying to write default (embedded) file to standard path {log4NetFileInfo.FullName}");
                        try
                        {
                            // Create overwrites any existing file. Each log4net-mode construction
                            // replaces a log4net.xml in the settings directory with the embedded
                            // copy.
                            using (var fs = log4NetFileInfo.Create())
                            {
                                // GetResourceStream first tries the assembly name plus this name,
                                // for an assembly named X that is X.log4net.log4net.xml.
                                const string resourceName = "log4net.log4net.xml";
                                using (var stream = GetResourceStream(GetType().Assembly, resourceName))
                                {
                                    stream.CopyTo(fs);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed write is only reported on the console; the code below uses
                            // whatever file exists.
                            Console.WriteLine($"LoggingService.Config: Failed to write default (embedded) file to standard path {log4NetFileInfo.FullName}");
                            Console.WriteLine(ex);
                        }

                        // Refresh rereads the file state, so Exists reflects the write above.
                        log4NetFileInfo.Refresh();

                        if (log4NetFileInfo.Exists)
                        {
                            try
                            {
                                XmlConfigurator.ConfigureAndWatch(log4NetFileInfo);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex);
                                // If the embedded copy also fails to load, the exception
                                // propagates out of the constructor.
                                LoadDefaultSettingsFromStream();
                            }
                        }
                        else
                        {
                            LoadDefaultSettingsFromStream();
                        }

                        // Runs only in log4net mode, after one of the two configuration paths has
                        // succeeded.
                        MelraLin.Logging.LogManager.Adapter = new SharedLoggerFactoryAdapter(
                            MelraLin.Logging.LogLevel.All, false, true, false, null);
                        break;
                    }

                // These types need no setup; None and Window still fail later in CreateLogger.
                case LogServiceType.None:
                case LogServiceType.Debug:
                case LogServiceType.Console:
                case LogServiceType.Window:
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(_logServiceType), _logServiceType.ToString());
            }
        }

        /// <summary>
        /// Runs both when the file is missing and when loading it threw. A failure here is written
        /// to the console and rethrown.
        /// </summary>
        private void LoadDefaultSettingsFromStream()
        {
            Console.WriteLine("LoggingService.Config: No log4net settings file found, falling back to default (embedded)");
            using (var stream = GetResourceStream(GetType().Assembly, "log4net.log4net.xml"))
            {
                try
                {
                    XmlConfigurator.Configure(stream);
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Tries the assembly-qualified name first, then the first manifest resource whose name
        /// ends with the given name. For example, Foo.Settings.log4net.log4net.xml passes the
        /// suffix test. If neither is found, it throws FileNotFoundException naming only the first
        /// guess. The caller disposes the returned stream.
        /// </summary>
        private static Stream GetResourceStream(Assembly ass, string fullResourceName)
        {
            var firstGuess = ass.GetName().Name + "." + fullResourceName;
            var stream = ass.GetManifestResourceStream(firstGuess);
            if (stream == null)
            {
                var allNames = ass.GetManifestResourceNames();
                foreach (var name in allNames)
                {
                    if (name.EndsWith(fullResourceName, StringComparison.Ordinal))
                    {
                        stream = ass.GetManifestResourceStream(name);
                        break;
                    }
                }
            }

            if (stream == null)
            {
                throw new FileNotFoundException("Could not establish resource stream, make sure the path [" + firstGuess + "] exists.");
            }

            return stream;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetEnvironmentVariable(string lpName, string lpValue);

        /// <summary>
        /// In log4net mode the logger is named after the runtime type of o, so a null o throws
        /// there. Console and Debug ignore o, and other types throw ArgumentOutOfRangeException.
        /// </summary>
        public ISCLogger CreateLogger(object o)
        {
            switch (_logServiceType)
            {
                case LogServiceType.Console:
                    return new ConsoleLogger();

                case LogServiceType.Debug:
                    return new DebugLogger();

                case LogServiceType.Log4net:
                    return new Log4NetLogger(global::log4net.LogManager.GetLogger(o.GetType()));

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Each call returns a new wrapper. In log4net mode, wrappers with the same name share the
        /// one log4net logger that LogManager keeps for that name.
        /// </summary>
        public ISCLogger CreateLogger(string loggerName)
        {
            switch (_logServiceType)
            {
                case LogServiceType.Console:
                    return new ConsoleLogger();

                case LogServiceType.Debug:
                    return new DebugLogger();

                case LogServiceType.Log4net:
                    return new Log4NetLogger(global::log4net.LogManager.GetLogger(loggerName));

                default:
                    throw new ArgumentException("Logger type not implemented!", nameof(loggerName));
            }
        }
    }
}
