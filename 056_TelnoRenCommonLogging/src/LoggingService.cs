/*
 * Sets up log4net and hands out loggers that wrap log4net loggers. The constructor stores the
 * chosen service type and calls Config, which publishes the logs folder as a process environment
 * variable and then loads log4net.xml from the settings folder. CreateLogger checks that same
 * stored type.
 */
using log4net.Config;
using TelnoRen.Common.Logging.Loggers.log4net;
using TelnoRen.Installation;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace TelnoRen.Common.Logging
{
    public class LoggingService
    {
        public enum LogServiceType { None = 0, Log4net = 1, Console = 2, Window = 3 };

        /// <summary>
        /// Static, so every instance shares it: constructing a new LoggingService changes the type
        /// that all existing instances use in CreateLogger.
        /// </summary>
        private static LogServiceType _logServiceType;

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool SetEnvironmentVariable(string lpName, string lpValue);

        public LoggingService() : this(LogServiceType.Log4net)
        {
        }

        public LoggingService(LogServiceType logServiceType)
        {
            _logServiceType = logServiceType;
            Config();
        }

        public void Config()
        {
            switch (_logServiceType)
            {
                case LogServiceType.Log4net:
                    {
                        string logDirectory = ApplicationPaths.LogsPath;
                        // Set before the XML is loaded, so the variable is already in the process
                        // environment when log4net reads the file.
                        SetEnvironmentVariable("TelnoRenLogPath", logDirectory);
                        FileInfo log4netConfig = new FileInfo(Path.Combine(ApplicationPaths.SettingsPath, "log4net.xml"));
                        // ConfigureAndWatch also re-applies the configuration whenever log4net.xml
                        // changes on disk.
                        log4net.Config.XmlConfigurator.ConfigureAndWatch(log4netConfig);
                    }
                    break;
                default:
                    // None, Console and Window all end up here, so the constructor throws for
                    // them.
                    throw new Exception("Logging type is not implemented");
            }
        }

        public ISCLogger CreateLogger(object o)
        {
            switch (_logServiceType)
            {
                case LogServiceType.Log4net:
                    {
                        // Loggers are named by the runtime type of o, so a null o throws a
                        // NullReferenceException.
                        return new Log4NetLogger(log4net.LogManager.GetLogger(o.GetType()));
                    }
            }
            throw new Exception("Logger type not implemented!");
        }

        public ISCLogger CreateLogger(string loggerName)
        {
            switch (_logServiceType)
            {
                case LogServiceType.Log4net:
                    {
                        return new Log4NetLogger(log4net.LogManager.GetLogger(loggerName));
                    }
            }
            throw new Exception("Logger type not implemented!");
        }
    }
}
