using System;

namespace MelraLin.Logging
{
    /// <summary>
    /// Creates the loggers that LogManager hands out; the application sets one through
    /// LogManager.Adapter.
    /// </summary>
    public interface ILoggerFactoryAdapter
    {
        ILog GetLogger(Type type);

        ILog GetLogger(string key);
    }
}
