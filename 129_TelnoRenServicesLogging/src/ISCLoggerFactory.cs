namespace TelnoRen.Services.Logging
{
    public interface ISCLoggerFactory
    {
        /// <summary>
        /// The logger name tells where the messages of that logger come from.
        /// </summary>
        ISCLogger CreateLogger(string loggerName);
    }
}
