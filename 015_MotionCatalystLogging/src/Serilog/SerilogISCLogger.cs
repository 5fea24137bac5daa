/*
 * Adapts a Serilog logger to the ISCLogger interface and tags every event with the logger's name
 * as SourceContext. Each level method first asks the contextual logger whether that level is
 * enabled and returns early if not. It then builds the text through the base class's AddPrefix
 * from the compiler-supplied caller line, member and file, writes it at the matching Serilog
 * level, and raises the base class's event for that level with the same text and exception. Trace
 * maps to Verbose, Info to Information and Warn to Warning, and Trace raises no event. Because the
 * level properties query the contextual logger, Serilog's minimum level and source overrides
 * decide which calls do any work.
 */
using System.Runtime.CompilerServices;
using MelraLin.Logging;
using Serilog.Events;
using ILogger = Serilog.ILogger;

namespace MotionCatalyst.Logging.Serilog;

/// <summary>
/// Serilog-backed implementation of ISCLogger
/// Wraps Serilog.ILogger with string-prefixed method calls for backward compatibility
/// </summary>
public sealed class SerilogISCLogger : ScLoggerBase, ISCLogger
{
    /// <summary>
    /// This is the contextual logger made in the constructor, not the one passed in. Every write
    /// and level check goes through it, so they all carry this logger's SourceContext.
    /// </summary>
    private readonly ILogger _logger;

    // Prefix to be added to every message, example: "SomeFile: SomeMethod(123): original message"
    // Important: _sourcePrefix is intentionally shortened to filename, since full path ("...bin\Debug\net10.0-windows\SomeFile") is allmost useless
    private readonly string _sourcePrefix;

    /// <summary>
    /// Creates a new ISCLogger backed by Serilog
    /// </summary>
    public SerilogISCLogger(ILogger logger, string name)
    {
        // A null logger or name throws ArgumentNullException before any field is set.
        ArgumentNullException.ThrowIfNull(logger, nameof(logger));
        ArgumentNullException.ThrowIfNull(name, nameof(name));
        // The configuration's PerfProfile override and file filter read SourceContext. A name such
        // as PerfProfile.Render therefore enables Verbose for this logger and sends its events to
        // the PerfProfile file as well as the main one.
        this._logger = logger.ForContext("SourceContext", name);
        // With the name src/SomeFile.cs the prefix is SomeFile. A dotted logger name loses its
        // last segment, so PerfProfile.Render gives PerfProfile.
        this._sourcePrefix = Path.GetFileNameWithoutExtension(name); //only filename, without full path and extension
    }

    /// <summary>
    /// Trace writes at Verbose and is the only level that raises no base event. The compiler fills
    /// the caller line, member and file at the call site, so callers pass only the message.
    /// </summary>
    public override void Trace(
        StringIfNotFormattableStringAdapter message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        // Returning before AddPrefix means no prefix work is done when Verbose is off, which under
        // a Debug minimum is every context without a Verbose override.
        if (!this.IsTraceEnabled)
            return;
        string prefixedMessage = this.AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger.Verbose(prefixedMessage);
    }

    /// <summary>
    /// Same flow, with the exception handed to Serilog, where the Exception token renders it.
    /// </summary>
    public override void Trace(
        Exception e,
        StringIfNotFormattableStringAdapter message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsTraceEnabled)
            return;
        string prefixedMessage = this.AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger.Verbose(e, prefixedMessage);
    }

    /// <summary>
    /// Interpolated strings bind to the FormattableString overloads. The value reaches AddPrefix
    /// only after the level check, so a disabled level still evaluates the arguments at the call
    /// site but never formats them.
    /// </summary>
    public override void Trace(
        FormattableString message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsTraceEnabled)
            return;
        string prefixedMessage = this.AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger.Verbose(prefixedMessage);
    }

    /// <summary>
    /// Interpolated text plus exception, written at Verbose with no event raised.
    /// </summary>
    public override void Trace(
        Exception e,
        FormattableString message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsTraceEnabled)
            return;
        string prefixedMessage = this.AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger.Verbose(e, prefixedMessage);
    }

    /// <summary>
    /// Debug writes first and then raises the Debug event with a null exception, so handlers see
    /// the same text as the file, including the placeholder below.
    /// </summary>
    public override void Debug(
        StringIfNotFormattableStringAdapter message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsDebugEnabled)
            return;
        string prefixedMessage = this.AddPrefix(message, methodName, callerFilePath, callerLineNumber);

        // Replace an empty message with a placeholder so the entry is not lost
        if (string.IsNullOrEmpty(prefixedMessage))
        {
            // With _sourcePrefix SomeFile the entry reads "SomeFile: (empty message)". Only this
            // overload substitutes; every other method passes empty text through unchanged.
            prefixedMessage = $"{_sourcePrefix}: (empty message)";
        }
        _logger.Debug(prefixedMessage);
        this.RaiseOnDebug(prefixedMessage, null);
    }

    /// <summary>
    /// The exception goes both to Serilog and to the Debug event, along with the prefixed text.
    /// </summary>
    public override void Debug(
        Exception e,
        StringIfNotFormattableStringAdapter message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsDebugEnabled)
            return;
        string prefixedMessage = this.AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger.Debug(e, prefixedMessage);
        this.RaiseOnDebug(prefixedMessage, e);
    }

    /// <summary>
    /// Unlike the string overload above, this one does no empty-text substitution.
    /// </summary>
    public override void Debug(
        FormattableString message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsDebugEnabled)
            return;
        string prefixedMessage = this.AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger.Debug(prefixedMessage);
        this.RaiseOnDebug(prefixedMessage, null);
    }

    /// <summary>
    /// Both the interpolated text and the exception reach Serilog and the Debug event.
    /// </summary>
    public override void Debug(
        Exception e,
        FormattableString message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsDebugEnabled)
            return;
        string prefixedMessage = this.AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger.Debug(e, prefixedMessage);
        this.RaiseOnDebug(prefixedMessage, e);
    }

    /// <summary>
    /// In this exception-only overload, AddPrefix is called without a message, so the entry text is
    /// only the caller prefix and the details come from the exception. Error, Fatal, Info and Warn
    /// have overloads of the same shape.
    /// </summary>
    public override void Debug(
        Exception e,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsDebugEnabled)
            return;
        string prefixedMessage = this.AddPrefix(methodName, callerFilePath, callerLineNumber);
        _logger.Debug(e, prefixedMessage);
        this.RaiseOnDebug(prefixedMessage, e);
    }

    /// <summary>
    /// Error events go to the main file and also to the error file, whose sub-logger keeps Error
    /// and above. The text is then raised through the Error event.
    /// </summary>
    public override void Error(
        StringIfNotFormattableStringAdapter message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsErrorEnabled)
            return;
        string prefixedMessage = this.AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger.Error(prefixedMessage);
        this.RaiseOnError(prefixedMessage, null);
    }

    /// <summary>
    /// Exception and text go to Serilog and then to the Error event.
    /// </summary>
    public override void Error(
        Exception e,
        StringIfNotFormattableStringAdapter message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsErrorEnabled)
            return;
        string prefixedMessage = this.AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger.Error(e, prefixedMessage);
        this.RaiseOnError(prefixedMessage, e);
    }

    [System.Diagnostics.Conditional("DEBUG")]
    private static void BreakIfDebugger()
    {
        if (_inBreakIfDebugger || !System.Diagnostics.Debugger.IsAttached)
            return;
        try
        {
            _inBreakIfDebugger = true;
            System.Diagnostics.Debugger.Break();
        }
        finally
        {
            _inBreakIfDebugger = false;
        }
    }

    private static bool _inBreakIfDebugger;

    /// <summary>
    /// Same flow as the string overload; the FormattableString reaches AddPrefix only after the
    /// level check passes.
    /// </summary>
    public override void Error(
        FormattableString message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsErrorEnabled)
            return;
        string prefixedMessage = AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger.Error(prefixedMessage);
        this.RaiseOnError(prefixedMessage, null);
    }

    public override void Error(
        Exception e,
        FormattableString message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsErrorEnabled)
            return;
        string prefixedMessage = AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger.Error(e, prefixedMessage);
        this.RaiseOnError(prefixedMessage, e);
    }

    /// <summary>
    /// Exception-only Error: the text is the prefix alone, the exception is attached, and the Error
    /// event gets that exception.
    /// </summary>
    public override void Error(
        Exception e,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsErrorEnabled)
            return;
        string prefixedMessage = this.AddPrefix(methodName, callerFilePath, callerLineNumber);
        _logger.Error(e, prefixedMessage);
        this.RaiseOnError(prefixedMessage, e);
    }

    /// <summary>
    /// Fatal is Serilog's highest level, so under either configuration in
    /// SerilogConfigurationService the check passes for every context, including those raised to
    /// Error.
    /// </summary>
    public override void Fatal(
        StringIfNotFormattableStringAdapter message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsFatalEnabled)
            return;
        string prefixedMessage = this.AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger.Fatal(prefixedMessage);
        this.RaiseOnFatal(prefixedMessage, null);
    }

    /// <summary>
    /// Exception and text go to Serilog and then to the Fatal event.
    /// </summary>
    public override void Fatal(
        Exception e,
        StringIfNotFormattableStringAdapter message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsFatalEnabled)
            return;
        string prefixedMessage = this.AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger.Fatal(e, prefixedMessage);
        this.RaiseOnFatal(prefixedMessage, e);
    }

    public override void Fatal(
        FormattableString message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsFatalEnabled)
            return;
        string prefixedMessage = this.AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger.Fatal(prefixedMessage);
        this.RaiseOnFatal(prefixedMessage, null);
    }

    public override void Fatal(
        Exception e,
        FormattableString message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsFatalEnabled)
            return;
        string prefixedMessage = this.AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger.Fatal(e, prefixedMessage);
        this.RaiseOnFatal(prefixedMessage, e);
    }

    public override void Fatal(
        Exception e,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsFatalEnabled)
            return;
        string prefixedMessage = this.AddPrefix(methodName, callerFilePath, callerLineNumber);
        _logger.Fatal(e, prefixedMessage);
        this.RaiseOnFatal(prefixedMessage, e);
    }

    /// <summary>
    /// Info writes at Serilog's Information level. In the secondary configuration, contexts named
    /// NHibernate or under it are raised to Error, so Info and Warn calls from those names return
    /// at the level check.
    /// </summary>
    public override void Info(
        StringIfNotFormattableStringAdapter message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsInfoEnabled)
            return;
        string prefixedMessage = this.AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger.Information(prefixedMessage);
        this.RaiseOnInfo(prefixedMessage, null);
    }

    public override void Info(
        Exception e,
        StringIfNotFormattableStringAdapter message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsInfoEnabled)
            return;
        string prefixedMessage = this.AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger.Information(e, prefixedMessage);
        this.RaiseOnInfo(prefixedMessage, e);
    }

    public override void Info(
        FormattableString message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsInfoEnabled)
            return;
        string prefixedMessage = this.AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger.Information(prefixedMessage);
        this.RaiseOnInfo(prefixedMessage, null);
    }

    public override void Info(
        Exception e,
        FormattableString message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsInfoEnabled)
            return;
        string prefixedMessage = this.AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger.Information(e, prefixedMessage);
        this.RaiseOnInfo(prefixedMessage, e);
    }

    /// <summary>
    /// Exception-only Info: the entry carries the caller prefix and the exception.
    /// </summary>
    public override void Info(
        Exception e,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsInfoEnabled)
            return;
        string prefixedMessage = this.AddPrefix(methodName, callerFilePath, callerLineNumber);
        _logger.Information(e, prefixedMessage);
        this.RaiseOnInfo(prefixedMessage, e);
    }

    /// <summary>
    /// Warn writes at Serilog's Warning level and then raises the Warn event.
    /// </summary>
    public override void Warn(
        StringIfNotFormattableStringAdapter message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsWarnEnabled)
            return;
        string prefixedMessage = this.AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger.Warning(prefixedMessage);
        this.RaiseOnWarn(prefixedMessage, null);
    }

    public override void Warn(
        Exception e,
        StringIfNotFormattableStringAdapter message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsWarnEnabled)
            return;
        string prefixedMessage = this.AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger.Warning(e, prefixedMessage);
        this.RaiseOnWarn(prefixedMessage, e);
    }

    public override void Warn(
        FormattableString message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsWarnEnabled)
            return;
        string prefixedMessage = this.AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger.Warning(prefixedMessage);
        this.RaiseOnWarn(prefixedMessage, null);
    }

    public override void Warn(
        Exception e,
        FormattableString message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsWarnEnabled)
            return;
        string prefixedMessage = this.AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger.Warning(e, prefixedMessage);
        this.RaiseOnWarn(prefixedMessage, e);
    }

    public override void Warn(
        Exception e,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string methodName = null,
        [CallerFilePath] string callerFilePath = null)
    {
        if (!this.IsWarnEnabled)
            return;
        string prefixedMessage = this.AddPrefix(methodName, callerFilePath, callerLineNumber);
        _logger.Warning(e, prefixedMessage);
        this.RaiseOnWarn(prefixedMessage, e);
    }

    #region Level checks

    /// <summary>
    /// Each property maps an ISCLogger level to Serilog's: Trace to Verbose, Info to Information,
    /// Warn to Warning. The answer reflects the minimum level and any override matching this
    /// SourceContext, not sink filters such as the one on the error-only file.
    /// </summary>
    public override bool IsTraceEnabled => _logger.IsEnabled(LogEventLevel.Verbose);
    public override bool IsDebugEnabled => _logger.IsEnabled(LogEventLevel.Debug);
    public override bool IsErrorEnabled => _logger.IsEnabled(LogEventLevel.Error);
    public override bool IsFatalEnabled => _logger.IsEnabled(LogEventLevel.Fatal);
    public override bool IsInfoEnabled => _logger.IsEnabled(LogEventLevel.Information);
    public override bool IsWarnEnabled => _logger.IsEnabled(LogEventLevel.Warning);

    #endregion
}
