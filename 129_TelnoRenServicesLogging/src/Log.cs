/*
 * Keeps one lazily created logger per named area and hands out the same instance until Init runs
 * again. Init stores the factory and clears the cached loggers, so each property builds a fresh
 * one from the new factory on its next read. Every property calls CreateLogger, which needs no
 * prior Init. Without one, it builds a log4net service from registry paths. It then attaches the
 * static event handlers present at that moment to the new logger.
 */
using System.Runtime.CompilerServices;
using TelnoRen.Installation.Info;

namespace TelnoRen.Services.Logging
{
    /// <summary>
    /// Centralized location to create (and re-create) loggers
    /// 
    /// Note: It is possible that code
    /// may be executed before Init is called for this class.
    /// In those cases, log output might not be sent where expected
    /// You can check Log.IsInitialized
    /// </summary>
    public static class Log
    {
        private static ISCLoggerFactory _loggerFactory;
        private static ISCLogger _app;
        private static ISCLogger _present;
        private static ISCLogger _model;
        private static ISCLogger _analysis;
        private static ISCLogger _vm;
        private static ISCLogger _licensing;
        private static ISCLogger _collect;
        private static ISCLogger _general;
        private static ISCLogger _test;
        private static ISCLogger _perfProfile;
        private static ISCLogger _video;
        private static ISCLogger _interaction;
        private static ISCLogger _utilities;
        private static ISCLogger _ffmpeg;
        private static ISCLogger _dalretix;
        private static ISCLogger _considered;

        /// <summary>
        /// Set true by the first Init and never reset. CreateLogger checks it to decide whether to
        /// build a fallback service.
        /// </summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Handlers are attached only when CreateLogger builds a logger, so subscribing later
        /// misses loggers already cached until a forced Init clears them. There is no static Trace
        /// event.
        /// </summary>
        public static event OnLogEventHandler OnError;

        public static event OnLogEventHandler OnFatal;

        public static event OnLogEventHandler OnWarn;

        public static event OnLogEventHandler OnInfo;

        public static event OnLogEventHandler OnDebug;

        /// <summary>
        /// Each property builds its logger on first read and keeps it until the next Init that
        /// runs. The string is the logger name passed to the factory.
        /// </summary>
        public static ISCLogger App => _app ?? (_app = CreateLogger("Application"));

        public static ISCLogger Collect => _collect ?? (_collect = CreateLogger("Collect"));

        public static ISCLogger General => _general ?? (_general = CreateLogger("General"));

        public static ISCLogger Analysis => _analysis ?? (_analysis = CreateLogger("Analysis"));

        public static ISCLogger Interaction => _interaction ?? (_interaction = CreateLogger("Iact"));

        public static ISCLogger Licensing => _licensing ?? (_licensing = CreateLogger("Licensing"));

        public static ISCLogger Model => _model ?? (_model = CreateLogger("Model"));

        public static ISCLogger PerfProfile => _perfProfile ?? (_perfProfile = CreateLogger("PerfProfile"));

        public static ISCLogger Present => _present ?? (_present = CreateLogger("Present"));

        public static ISCLogger Test => _test ?? (_test = CreateLogger("Test"));

        public static ISCLogger Utilities => _utilities ?? (_utilities = CreateLogger("Utilities"));

        public static ISCLogger VM => _vm ?? (_vm = CreateLogger("VM"));

        public static ISCLogger Video => _video ?? (_video = CreateLogger("Video"));

        public static ISCLogger FFmpeg => _ffmpeg ?? (_ffmpeg = CreateLogger("FFmpeg"));

        public static ISCLogger DALRETIX => _dalretix ?? (_dalretix = CreateLogger("DALRETIX"));

        /// <summary>Errors that were caught and dealt with, logged for the record.</summary>
        public static ISCLogger Considered => _considered ?? (_considered = CreateLogger("Considered"));

        /// <summary>
        /// Without force, any call after the first returns at once and the first factory stays.
        /// With force, the factory is replaced and every cache is cleared. References that callers
        /// already hold still point at loggers from the old factory.
        /// </summary>
        public static void Init(ISCLoggerFactory logService, bool force = false)
        {
            if (IsInitialized && !force)
            {
                return;
            }

            _loggerFactory = logService;
            _app = null;
            _collect = null;
            _general = null;
            _analysis = null;
            _interaction = null;
            _licensing = null;
            _model = null;
            _perfProfile = null;
            _present = null;
            _test = null;
            _utilities = null;
            _vm = null;
            _video = null;
            _ffmpeg = null;
            _dalretix = null;
            _considered = null;
            IsInitialized = true;
        }

        public static ISCLogger CreateLogger(string loggerName)
        {
            if (!IsInitialized)
            {
                // Paths are read from the registry and disposed once the log4net service is built.
                using (var paths = ApplicationPaths.FromRegistry())
                {
                    Init(new LoggingService(LoggingService.LogServiceType.Log4net, paths.LogsDir, paths.SettingsDir));
                }

                // General re-enters CreateLogger, but IsInitialized is already true, so that call
                // goes straight to the factory and caches General before the warning is written.
                General.Warn("!!!! Logging framework initialized statically");
            }

            // Every call builds a new logger; only the properties above keep one.
            var result = _loggerFactory.CreateLogger(loggerName);

            // Each static event is attached only if it has handlers at this moment.
            if (OnFatal != null)
            {
                result.OnFatal += OnFatal;
            }

            if (OnError != null)
            {
                result.OnError += OnError;
            }

            if (OnWarn != null)
            {
                result.OnWarn += OnWarn;
            }

            if (OnInfo != null)
            {
                result.OnInfo += OnInfo;
            }

            if (OnDebug != null)
            {
                result.OnDebug += OnDebug;
            }

            return result;
        }
    }
}
