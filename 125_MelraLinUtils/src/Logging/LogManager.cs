using System;

namespace MelraLin.Logging
{
    /// <summary>
    /// Hands out loggers from the current Adapter. Loggers are fetched when asked for, so a logger
    /// taken before the application sets its adapter keeps the one that was current then.
    /// </summary>
    public static class LogManager
    {
        private static volatile ILoggerFactoryAdapter _adapter = new NoOpLoggerFactoryAdapter();

        /// <summary>
        /// Setting null puts back the adapter that writes nothing.
        /// </summary>
        public static ILoggerFactoryAdapter Adapter
        {
            get => _adapter;
            set => _adapter = value ?? new NoOpLoggerFactoryAdapter();
        }

        public static ILog GetLogger<T>() => GetLogger(typeof(T));

        public static ILog GetLogger(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            return _adapter.GetLogger(type);
        }

        public static ILog GetLogger(string key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            return _adapter.GetLogger(key);
        }
    }
}
