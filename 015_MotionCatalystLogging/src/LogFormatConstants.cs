namespace MotionCatalyst.Logging;

/// <summary>
/// Shared constants for the log formatting pipeline.
/// </summary>
public static class LogFormatConstants
{
	/// <summary>
	/// Format string for the prefix on formattable log messages.
	/// </summary>
	public const string FormattablePrefix = "{0}:L{1}.{2}(): ";
}
