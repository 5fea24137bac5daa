/*
 * Lists three environments: production, development and unit test.
 */
namespace MotionCatalyst.Logging;

public enum SentryEnvironmentEnum
{
	Production,
	Development,
	UnitTest
}
