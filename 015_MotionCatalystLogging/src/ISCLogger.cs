/*
 * Declares a logging contract with six levels: Trace, Debug, Info, Warn, Error and Fatal. Each
 * level has an enabled flag, an event and a set of write overloads. Every write method ends with
 * three optional parameters that the compiler fills with the caller's line number, member name and
 * source file path, so call sites pass only a message, an exception or both. A message comes
 * either as a FormattableString, which keeps an interpolated string's format and arguments apart,
 * or as a StringIfNotFormattableStringAdapter.
 */
using System.Runtime.CompilerServices;

namespace MotionCatalyst.Logging;

/// <summary>
/// Each call hands the implementation its source location as separate values, so the caller never
/// has to write that location into the message text.
/// </summary>
public interface ISCLogger
{
	/// <summary>
	/// There is one event per level, and each subscriber is handed a message and an exception that
	/// may be null, as the OnLogEventHandler signature declares.
	/// </summary>
	event OnLogEventHandler OnDebug;
	event OnLogEventHandler OnError;
	event OnLogEventHandler OnFatal;
	event OnLogEventHandler OnInfo;
	event OnLogEventHandler OnTrace;
	event OnLogEventHandler OnWarn;
	/// <summary>
	/// There is one enabled flag per level; checking it first lets a caller skip building a message
	/// for a level the logger reports as disabled.
	/// </summary>
	bool IsDebugEnabled { get; }
	bool IsErrorEnabled { get; }
	bool IsFatalEnabled { get; }
	bool IsInfoEnabled { get; }
	bool IsTraceEnabled { get; }
	bool IsWarnEnabled { get; }
	/// <summary>
	/// The caller-info parameters must stay last and optional. Passing explicit values for them
	/// replaces what the compiler would insert, so ordinary calls leave them out.
	/// </summary>
	void Trace(StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);
	void Trace(Exception e, StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);
	/// <summary>
	/// An interpolated string argument can bind to this FormattableString overload, which leaves
	/// its format and argument values available separately.
	/// </summary>
	void Trace(FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);
	void Trace(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);

	void Debug(StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);
	void Debug(Exception e, StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);
	void Debug(FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);
	void Debug(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);
	/// <summary>
	/// This exception-only overload logs an exception with no message argument. Trace has no such
	/// overload, while Debug, Info, Warn, Error and Fatal each declare one.
	/// </summary>
	void Debug(Exception e, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);

	/// <summary>
	/// Info offers the same five argument shapes as Debug: message, exception with message, both
	/// for each message type, and exception alone.
	/// </summary>
	void Info(StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);
	void Info(Exception e, StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);
	void Info(FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);
	void Info(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);
	void Info(Exception e, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);

	/// <summary>
	/// Warn repeats that five-overload set with the same parameter order and caller-info defaults.
	/// </summary>
	void Warn(StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);
	void Warn(Exception e, StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);
	void Warn(FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);
	void Warn(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);
	void Warn(Exception e, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);

	/// <summary>
	/// Error declares its overloads in a different order from the other levels, which has no
	/// effect, because C# overload resolution ignores declaration order.
	/// </summary>
	void Error(StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);
	void Error(FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);
	void Error(Exception e, StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);
	void Error(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);
	void Error(Exception e, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);

	/// <summary>
	/// Fatal mirrors the five-overload set of the other levels.
	/// </summary>
	void Fatal(StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);
	void Fatal(Exception e, StringIfNotFormattableStringAdapter message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);
	void Fatal(FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);
	void Fatal(Exception e, FormattableString message, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);
	void Fatal(Exception e, [CallerLineNumber] int callerLineNumber = 0, [CallerMemberName] string? methodName = null, [CallerFilePath] string? callerFilePath = null);
}
