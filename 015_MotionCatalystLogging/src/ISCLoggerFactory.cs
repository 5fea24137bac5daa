/*
 * Creates an ISCLogger for a given logger name string.
 */
namespace MotionCatalyst.Logging;

public interface ISCLoggerFactory
{
	ISCLogger CreateLogger(string loggerName);
}
