/*
 * Delegate that takes a verb string and returns a string.
 */
namespace MotionCatalyst.Logging;

public delegate string LogTimedHandler(string verb);
