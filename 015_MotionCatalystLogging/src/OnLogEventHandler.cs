/*
 * Callback signature for log events: a message plus an optional exception.
 */
namespace MotionCatalyst.Logging;

public delegate void OnLogEventHandler(string message, Exception? e);
