/*
 * Serves as the base for ISCLogger implementations. It declares the abstract overloads for each
 * level from Trace to Fatal, which take a message as a string adapter or a FormattableString,
 * optionally with an exception, plus a caller line, method name and file path. Derived loggers
 * build their text with the AddPrefix helpers, which reduce the caller path to a bare file name
 * through a static cache shared by all instances. They then notify listeners through the RaiseOn
 * methods, which reject a null message and, for Error and Fatal, hold back a TestException unless
 * it asserts failure.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.CompilerServices;
using MotionCatalyst.Logging;

namespace MotionCatalyst.Logging;

public abstract class ScLoggerBase : ISCLogger
{
    /*
     * * * * * * * * * * * * * * * * * * * *
     *
     * Public Events
     *
     * * * * * * * * * * * * * * * * * * * *
     */

    public event OnLogEventHandler? OnDebug;
    /// <summary>
    /// OnError is raised only through RaiseOnError, which skips a TestException whose AssertFail is
    /// false; OnFatal is filtered the same way.
    /// </summary>
    public event OnLogEventHandler? OnError;
    public event OnLogEventHandler? OnFatal;
    public event OnLogEventHandler? OnInfo;
    public event OnLogEventHandler? OnTrace;
    public event OnLogEventHandler? OnWarn;

    /*
     * * * * * * * * * * * * * * * * * * * *
     *
     * Public Properties
     *
     * * * * * * * * * * * * * * * * * * * *
     */

    public virtual bool IsDebugEnabled => true;
    public virtual bool IsErrorEnabled => true;
    public virtual bool IsFatalEnabled => true;
    public virtual bool IsInfoEnabled => true;
    /// <summary>
    /// Trace is the only level reported as off by default. Each flag is virtual, so a derived
    /// logger can report its own levels.
    /// </summary>
    public virtual bool IsTraceEnabled => false;
    public virtual bool IsWarnEnabled => true;

    /*
     * * * * * * * * * * * * * * * * * * * *
     *
     * Public Methods
     *
     * * * * * * * * * * * * * * * * * * * *
     */

    public abstract void Trace(
        StringIfNotFormattableStringAdapter message,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );
    public abstract void Trace(
        Exception e,
        StringIfNotFormattableStringAdapter message,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );
    public abstract void Trace(
        FormattableString message,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );
    /// <summary>
    /// Trace stops at four overloads; each of Debug, Info, Warn, Error and Fatal also has a fifth
    /// overload that takes an exception with no message.
    /// </summary>
    public abstract void Trace(
        Exception e,
        FormattableString message,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );

    /// <summary>
    /// The caller details default to 0 and null. When both the method name and the file path are
    /// null, AddPrefix returns the bare message, but a line of 0 still prints as L0 whenever a
    /// prefix is built.
    /// </summary>
    public abstract void Debug(
        StringIfNotFormattableStringAdapter message,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );
    public abstract void Debug(
        Exception e,
        StringIfNotFormattableStringAdapter message,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );
    public abstract void Debug(
        FormattableString message,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );
    public abstract void Debug(
        Exception e,
        FormattableString message,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );
    public abstract void Debug(
        Exception e,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );

    public abstract void Info(
        StringIfNotFormattableStringAdapter message,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );
    public abstract void Info(
        Exception e,
        StringIfNotFormattableStringAdapter message,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );
    public abstract void Info(
        FormattableString message,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );
    public abstract void Info(
        Exception e,
        FormattableString message,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );
    public abstract void Info(
        Exception e,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );

    public abstract void Warn(
        StringIfNotFormattableStringAdapter message,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );
    public abstract void Warn(
        Exception e,
        StringIfNotFormattableStringAdapter message,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );
    public abstract void Warn(
        FormattableString message,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );
    public abstract void Warn(
        Exception e,
        FormattableString message,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );
    public abstract void Warn(
        Exception e,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );

    public abstract void Error(
        StringIfNotFormattableStringAdapter message,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );
    public abstract void Error(
        FormattableString message,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );
    public abstract void Error(
        Exception e,
        StringIfNotFormattableStringAdapter message,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );
    public abstract void Error(
        Exception e,
        FormattableString message,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );
    public abstract void Error(
        Exception e,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );

    public abstract void Fatal(
        StringIfNotFormattableStringAdapter message,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );
    public abstract void Fatal(
        Exception e,
        StringIfNotFormattableStringAdapter message,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );
    public abstract void Fatal(
        FormattableString message,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );
    public abstract void Fatal(
        Exception e,
        FormattableString message,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );
    public abstract void Fatal(
        Exception e,
        int callerLineNumber = 0,
        string? methodName = null,
        string? callerFilePath = null
        );

    /*
     * * * * * * * * * * * * * * * * * * * *
     *
     * Protected Methods
     *
     * * * * * * * * * * * * * * * * * * * *
     */

    protected string AddPrefix(FormattableString message, string? methodName, string? callerFilePath)
    {
        // With neither a method nor a file known, no prefix is added; the FormattableString is
        // formatted as it stands.
        if (methodName == null && callerFilePath == null)
        {
            return message.ToString();
        }

        // The file part is the path's name without its extension, so /src/Foo.cs gives Foo. A null
        // path interpolates as empty text, leaving output such as .Save(): msg.
        string? fileName = callerFilePath != null ? GetFileNameFromFilePath(callerFilePath) : null;
        // Constructors carry the member name .ctor, so a constructor or a missing method prints
        // Foo(): msg, while any other method prints Foo.Save(): msg.
        if (methodName == ".ctor" || methodName == null)
        {
            return $"{fileName}(): {message}";
        }
        else
        {
            return $"{fileName}.{methodName}(): {message}";
        }
    }

    protected string AddPrefix(FormattableString message, string? methodName, string? callerFilePath, int lineNumber)
    {
        if (methodName == null && callerFilePath == null)
        {
            return message.ToString();
        }

        string? fileName = callerFilePath != null ? GetFileNameFromFilePath(callerFilePath) : null;
        return methodName == ".ctor" || methodName == null
            ? $"{fileName}:L{lineNumber.ToString()}(): {message}"
            : $"{fileName}:L{lineNumber.ToString()}.{methodName}(): {message}";
    }

    /// <summary>
    /// Builds the prefix alone with no message and no null check on either argument, ending in a
    /// colon, for example Foo.Save(): or Foo(): for a constructor.
    /// </summary>
    protected string AddPrefix(string methodName, string callerFilePath)
    {
        string? fileName = GetFileNameFromFilePath(callerFilePath);
        return methodName == ".ctor" ? $"{fileName}():" : $"{fileName}.{methodName}():";
    }

    /// <summary>
    /// Builds the line-numbered prefix alone, for example Foo:L42.Save(): or Foo:L42(): for a
    /// constructor.
    /// </summary>
    protected string AddPrefix(string methodName, string callerFilePath, int lineNumber)
    {
        string? fileName = GetFileNameFromFilePath(callerFilePath);
        return methodName == ".ctor" ? $"{fileName}:L{lineNumber.ToString()}():" : $"{fileName}:L{lineNumber.ToString()}.{methodName}():";
    }

    protected string AddPrefix(StringIfNotFormattableStringAdapter message, string? methodName, string? callerFilePath)
    {
        if (methodName == null && callerFilePath == null)
        {
            // On this unprefixed path the text comes from the adapter's ToString, whereas the
            // prefixed path below reads its String property.
            return message.ToString();
        }

        string? fileName = callerFilePath != null ? GetFileNameFromFilePath(callerFilePath) : null;
        // A null String becomes empty text, so a prefix such as Foo.Save(): still appears with
        // nothing after it.
        var messageString = message.String ?? string.Empty;

        if (methodName == ".ctor" || methodName == null)
        {
            return $"{fileName}(): {messageString}";
        }
        else
        {
            return $"{fileName}.{methodName}(): {messageString}";
        }
    }

    protected string AddPrefix(StringIfNotFormattableStringAdapter message, string? methodName, string? callerFilePath, int lineNumber)
    {
        if (methodName == null && callerFilePath == null)
        {
            // Here too the unprefixed path reads ToString rather than String.
            var messageString = message.ToString();
            // Any null or empty result from ToString comes back as string.Empty, so this overload
            // never returns null.
            if (!string.IsNullOrEmpty(messageString))
                return messageString;
            else
                return string.Empty;
        }

        string? fileName = callerFilePath != null ? GetFileNameFromFilePath(callerFilePath) : null;
        // A null String becomes empty here as well, giving output such as Foo:L42.Save(): with no
        // message text.
        var messageStr = message.String ?? string.Empty;

        return methodName == ".ctor" || methodName == null
            ? $"{fileName}:L{lineNumber.ToString()}(): {messageStr}"
            : $"{fileName}:L{lineNumber.ToString()}.{methodName}(): {messageStr}";
    }

    /*
     * * * * * * * * * * * * * * * * * * * *
     *
     * Private Methods
     *
     * * * * * * * * * * * * * * * * * * * *
     */

    private static string GetFileName(string path) => Path.GetFileNameWithoutExtension(path);

    /// <summary>
    /// The static dictionary is shared by every logger, so each distinct path is normally reduced
    /// to a name only once. GetOrAdd may still run GetFileName twice for one path under a race.
    /// Nothing removes the entries, so the cache grows with the number of distinct caller files.
    /// </summary>
    private string? GetFileNameFromFilePath(string? callerFilePath) =>
        callerFilePath == null ? null : _fileNameCache.GetOrAdd(callerFilePath, GetFileName);

    protected void RaiseOnDebug(string message, Exception? e)
    {
        // A null message throws ArgumentNullException before any handler runs, whereas a null
        // exception is allowed and is passed through to the handlers.
        ArgumentNullException.ThrowIfNull(message, nameof(message));
        // The null-conditional call skips the raise when nothing is subscribed.
        OnDebug?.Invoke(message, e);
    }

    protected void RaiseOnError(string message, Exception? e)
    {
        ArgumentNullException.ThrowIfNull(message, nameof(message));
        // A TestException reaches OnError only when its AssertFail is true, while any other
        // exception, or none at all, always raises the event.
        if (e is not TestException te || te.AssertFail)
            OnError?.Invoke(message, e);
    }

    protected void RaiseOnFatal(string message, Exception? e)
    {
        ArgumentNullException.ThrowIfNull(message, nameof(message));
        // Fatal uses the same filter as Error: a TestException whose AssertFail is false reaches
        // no OnFatal handler.
        if (e is not TestException te || te.AssertFail)
            OnFatal?.Invoke(message, e);
    }

    protected void RaiseOnInfo(string message, Exception? e)
    {
        ArgumentNullException.ThrowIfNull(message, nameof(message));
        // Info is not filtered, so any exception, a TestException included, reaches the handlers.
        OnInfo?.Invoke(message, e);
    }

    protected void RaiseOnWarn(string message, Exception? e)
    {
        ArgumentNullException.ThrowIfNull(message, nameof(message));
        // Warnings are likewise unfiltered, unlike Error and Fatal.
        OnWarn?.Invoke(message, e);
    }

    /*
     * * * * * * * * * * * * * * * * * * * *
     *
     * Private Data Members
     *
     * * * * * * * * * * * * * * * * * * * *
     */
    private static readonly ConcurrentDictionary<string, string> _fileNameCache = new();
}
