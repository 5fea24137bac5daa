/*
 * Names three throttling states: not throttling, starting, and throttling.
 */
namespace MotionCatalyst.Logging;

public enum ThrottlingStateEnum
{
	NotThrottling,
	StartingToThrottle,
	Throttling
}
