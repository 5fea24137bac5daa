/*
 * Bridges the program's logger interface onto a log4net ILogger, with per-level overloads for
 * plain messages, interpolated FormattableString messages and exception-only calls. Each overload
 * checks its level first, then builds a message carrying a "file:Lline.method(): " prefix and
 * passes it to ILogger.Log with this class as the stack boundary. For Debug, Info, Warn, Error and
 * Fatal it then raises the matching base-class event with the same text. Interpolated messages go
 * through CreateDeferredMessage, which escapes non-numeric brace groups, shifts the user's
 * placeholder indices past the three prefix slots and wraps the result in a SystemStringFormat, so
 * log4net builds the text when it renders the event.
 */
using System;
using System.Buffers;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using log4net;
using log4net.Core;
using log4net.Util;

namespace MotionCatalyst.Logging.log4net;

/// <summary>
/// Implementation of ISCLogger that wraps log4net ILog.
/// All formatting is deferred until the message is actually rendered by log4net,
/// avoiding string.Format calls when the log level is disabled.
/// </summary>
/// <remarks>
/// Captures the FormattableString and formats the string only at render time.
/// SystemStringFormat.ToString() triggers the formatting, which occurs inside ILogger.Log()
/// after the level check, ensuring no formatting cost for disabled levels.
/// </remarks>
public sealed class Log4NetLogger : ScLoggerBase, ISCLogger
{
    /// <summary>
    /// Set by both constructors from the underlying log4net logger, which is why later uses carry
    /// the null-forgiving operator; every level check and every write goes through it.
    /// </summary>
    private readonly ILogger? _logger;
    /// <summary>
    /// Passed to every Log call; log4net treats this type as the boundary when walking the stack
    /// for location info, so frames inside this class are skipped and the method that called the
    /// logger is reported.
    /// </summary>
    private readonly Type _callerStackBoundaryDeclaringType;
    /// <summary>
    /// Fallback for the first prefix slot when no caller file path arrives; it is the logger name
    /// with its last dot-segment removed, e.g. "App.Core.Rig" gives "App.Core".
    /// </summary>
    private readonly string _sourcePrefix;
    private const string PrefixFormat = "{0}:L{1}.{2}(): ";
    /// <summary>
    /// Static, so this reentry guard is shared by all instances; it is true only while
    /// Debugger.Break is running.
    /// </summary>
    private static bool _inBreakIfDebugger;

    /// <summary>
    ///     Creates a deferred-formatting message from a FormattableString.
    ///     The returned SystemStringFormat.ToString() triggers the actual formatting,
    ///     which log4net calls inside its level check (deferred until render time).
    /// </summary>
    private SystemStringFormat CreateDeferredMessage(FormattableString message, int lineNumber, string? methodName, string? callerFilePath)
    {
        // Must equal the number of placeholders in PrefixFormat, because both the index shift and
        // the args layout depend on it.
        const int prefixOffset = 3;

        // Escape GUID-formatted strings like {GUID-string} in user messages to prevent
        // log4net from interpreting them as format placeholders {0}, {1}, etc.
        // This handles format tokens like {A1B2C3D4-...} that are meant to be literal text.
        var escapedFormat = EscapeGuidBracesInFormat(message.Format);

        // Adjust user's format indices by prefixOffset to account for added prefix placeholders
        // (e.g., user's {0} → {3}, {1} → {4} when prefix has {0}, {1}, {2})
        var adjustedFormat = AdjustFormatSpecifiers(escapedFormat, prefixOffset);

        // Escaping runs before the index shift: once a non-numeric group is doubled to {{...}},
        // AdjustFormatSpecifiers copies it as plain text. Trace: $"Speed {v:F2}" has Format "Speed
        // {0:F2}", which escaping leaves unchanged. The shift turns it into "Speed {3:F2}", and
        // joining the prefix gives "{0}:L{1}.{2}(): Speed {3:F2}". The prefix itself is never
        // shifted.
        var fullFormat = PrefixFormat + adjustedFormat;

        // One slot per prefix placeholder plus one per interpolated argument; with two arguments
        // the array has 5 entries, and user argument i lands at index i + 3.
        var args = new object[prefixOffset + message.ArgumentCount];
        // Use the file path from caller if available; fall back to the logger name prefix
        args[0] = callerFilePath is not null ? GetFileNameFromFilePath(callerFilePath) : _sourcePrefix;
        args[1] = lineNumber;
        // A null member name renders as ".ctor" in the prefix.
        args[2] = methodName ?? ".ctor";
        // Arguments are stored as objects without formatting; their ToString and format strings
        // run only when the SystemStringFormat is turned into text.
        for (int i = 0; i < message.ArgumentCount; i++)
        {
            args[prefixOffset + i] = message.GetArgument(i);
        }

        // InvariantCulture fixes number and date output regardless of thread culture, so {3:F2}
        // with 1.5 renders as "1.50" on every machine.
        return new SystemStringFormat(CultureInfo.InvariantCulture, fullFormat, args);
    }

    /// <summary>
    ///     Adjusts format specifier indices by adding an offset.
    ///     For example, if offset=3: "{0}" becomes "{3}", "{1}" becomes "{4}", "{2:F2}" becomes "{5:F2}".
    ///     Uses stack-allocated buffer for performance, falls back to heap for very large formats.
    /// </summary>
    private static string AdjustFormatSpecifiers(string format, int offset)
    {
        // Null or empty formats and a zero offset need no rewriting and are returned as given.
        if (string.IsNullOrEmpty(format) || offset == 0)
            return format;

        // Quick scan to check if any format specifiers exist
        if (!format.Contains('{'))
            return format;

        // The extra slack covers indices that gain digits, e.g. {9} shifted by 3 becomes {12};
        // formats of 512 characters or more use a heap array instead of the stack.
        Span<char> buffer = format.Length < 512
            ? stackalloc char[format.Length + 32]  // Room for index expansion
            : new char[format.Length + 64];         // Large format, use heap

        int destIndex = 0;
        int srcIndex = 0;

        ReadOnlySpan<char> formatSpan = format.AsSpan();

        // Single pass copying every character into buffer, rewriting only brace groups whose
        // content passes IsValidFormatSpecifier and whose index parses.
        while (srcIndex < formatSpan.Length)
        {
            char c = formatSpan[srcIndex];

            if (c == '{')
            {
                // Check for escaped brace
                if (srcIndex + 1 < formatSpan.Length && formatSpan[srcIndex + 1] == '{')
                {
                    // An escaped "{{" is copied as a pair and both characters are skipped, so the
                    // second brace is never read as the start of a placeholder.
                    buffer[destIndex++] = '{';
                    buffer[destIndex++] = '{';
                    srcIndex += 2;
                    continue;
                }

                // Try to parse format specifier
                int closeBrace = srcIndex + 1;
                // Stops at the nearest '}' after the opening brace; braces inside the group are
                // not tracked.
                while (closeBrace < formatSpan.Length && formatSpan[closeBrace] != '}')
                    closeBrace++;

                // An unclosed '{' is written alone and scanning resumes at the next character, so
                // the rest of the text is still processed.
                if (closeBrace >= formatSpan.Length)
                {
                    // No closing brace, copy as-is
                    buffer[destIndex++] = c;
                    srcIndex++;
                    continue;
                }

                // Found complete format specifier {index} or {index:format}
                int contentStart = srcIndex + 1;
                int contentLength = closeBrace - contentStart;
                // Content excludes both braces: for "{2:F2}" it is "2:F2".
                ReadOnlySpan<char> content = formatSpan.Slice(contentStart, contentLength);

                // Check if this looks like a valid format specifier (starts with digit)
                if (IsValidFormatSpecifier(content))
                {
                    // Parse the index (digits before an optional ',' or ':')
                    int separatorIndex = content.IndexOfAny(',', ':');
                    // For "2:F2" the index span is "2"; for "1,-8:F2" IndexOfAny finds the comma
                    // first, so the index is "1" and ",-8:F2" is kept as the tail.
                    ReadOnlySpan<char> indexSpan = separatorIndex >= 0 ? content.Slice(0, separatorIndex) : content;

                    // TryParse fails for digit runs too large for int; such a group falls through
                    // and is copied unchanged below.
                    if (int.TryParse(indexSpan, out int originalIndex))
                    {
                        // Adjust the index
                        int newIndex = originalIndex + offset;

                        buffer[destIndex++] = '{';

                        // Write new index
                        if (newIndex < 10)
                        {
                            // A single-digit index is written directly without building a string.
                            buffer[destIndex++] = (char)('0' + newIndex);
                        }
                        else
                        {
                            // Multi-digit index
                            string indexStr = newIndex.ToString();
                            // Indices of 10 and above go through ToString; "{7}" with offset 3
                            // takes this path and writes "10".
                            indexStr.AsSpan().CopyTo(buffer.Slice(destIndex));
                            destIndex += indexStr.Length;
                        }

                        // Copy alignment/format portion (e.g., ",5" or ":F2") if present
                        if (separatorIndex >= 0)
                        {
                            // The slice starts at the comma or colon, so ",5" or ":F2" is copied
                            // whole, keeping the user's alignment and format after the new index.
                            ReadOnlySpan<char> formatPortion = content.Slice(separatorIndex);
                            formatPortion.CopyTo(buffer.Slice(destIndex));
                            destIndex += formatPortion.Length;
                        }

                        buffer[destIndex++] = '}';
                        // Scanning resumes after the closing brace, so the group's characters are
                        // not visited twice.
                        srcIndex = closeBrace + 1;
                        continue;
                    }
                }

                // Not a valid format specifier, copy as-is
                ReadOnlySpan<char> original = formatSpan.Slice(srcIndex, closeBrace - srcIndex + 1);
                // Groups that are not placeholders, such as "{abc}", are copied verbatim with
                // their braces.
                original.CopyTo(buffer.Slice(destIndex));
                destIndex += original.Length;
                srcIndex = closeBrace + 1;
            }
            else
            {
                // Characters outside brace groups pass through unchanged.
                buffer[destIndex++] = c;
                srcIndex++;
            }
        }

        // Only the filled part of buffer becomes the result; the slack after destIndex is dropped.
        return new string(buffer.Slice(0, destIndex));
    }

    /// <summary>
    ///     Escapes GUID-formatted strings like {GUID-string} in user messages to prevent
    ///     log4net from interpreting them as format placeholders {0}, {1}, etc.
    ///     Uses stack-allocated buffer for performance, falls back to heap for very large messages.
    /// </summary>
    private static string EscapeGuidBracesInFormat(string? format)
    {
        // A null format yields an empty string; text without '{' is returned as the same instance
        // with no copying.
        if (string.IsNullOrEmpty(format) || !format.Contains('{'))
            return format ?? "";

        // Stack alloc for most logs (typical message < 256 chars)
        Span<char> buffer = format.Length < 256
            ? stackalloc char[format.Length * 2]  // Conservative: every brace doubles
            : new char[format.Length * 2];

        int destIndex = 0;
        int srcIndex = 0;

        ReadOnlySpan<char> formatSpan = format.AsSpan();

        // Keeps numeric placeholders and existing "{{" pairs, and doubles the braces around every
        // other closed {...} group.
        while (srcIndex < formatSpan.Length)
        {
            char c = formatSpan[srcIndex];

            if (c == '{')
            {
                // Check for already-escaped brace
                if (srcIndex + 1 < formatSpan.Length && formatSpan[srcIndex + 1] == '{')
                {
                    // An existing "{{" pair is copied whole and skipped, so its second brace does
                    // not open a new group.
                    buffer[destIndex++] = '{';
                    buffer[destIndex++] = '{';
                    srcIndex += 2;
                    continue;
                }

                // Try to parse format specifier {0}, {0:F2}
                int closeBrace = srcIndex + 1;
                // Finds the nearest '}' after the opening brace, as AdjustFormatSpecifiers does,
                // so both passes agree on where a group ends.
                while (closeBrace < formatSpan.Length && formatSpan[closeBrace] != '}')
                    closeBrace++;

                // An unclosed '{' is written alone and left undoubled; scanning continues with the
                // next character.
                if (closeBrace >= formatSpan.Length)
                {
                    // No closing brace, copy as-is
                    buffer[destIndex++] = c;
                    srcIndex++;
                    continue;
                }

                // Check if this is a valid format specifier (index only, index:format or
                // index,alignment)
                ReadOnlySpan<char> content = formatSpan.Slice(srcIndex + 1, closeBrace - srcIndex - 1);
                // Placeholders produced by the interpolation must keep single braces, otherwise
                // SystemStringFormat would print "{0}" literally instead of substituting the
                // argument.
                if (IsValidFormatSpecifier(content))
                {
                    // Keep valid format specifier as-is
                    ReadOnlySpan<char> formatSpec = formatSpan.Slice(srcIndex, closeBrace - srcIndex + 1);
                    formatSpec.CopyTo(buffer.Slice(destIndex));
                    destIndex += formatSpec.Length;
                }
                else
                {
                    // Not a valid format specifier - this is likely a literal brace
                    // Escape by doubling the braces
                    buffer[destIndex++] = '{';
                    // Example: "id {A1B2-C3}" becomes "id {{A1B2-C3}}", which String.Format
                    // renders back as "id {A1B2-C3}".
                    buffer[destIndex++] = '{';
                    content.CopyTo(buffer.Slice(destIndex));
                    destIndex += content.Length;
                    // The closing brace is doubled as well, matching the doubled opening brace.
                    buffer[destIndex++] = '}';
                    buffer[destIndex++] = '}';
                }

                // Both branches resume after the closing brace of the group.
                srcIndex = closeBrace + 1;
            }
            else
            {
                // Characters outside brace groups, including a lone '}', are copied unchanged.
                buffer[destIndex++] = c;
                srcIndex++;
            }
        }

        return new string(buffer.Slice(0, destIndex));
    }

    /// <summary>
    ///     Checks if the content inside braces is a valid format specifier.
    ///     Valid formats: index only (0, 1), index:format (0:N2, 1:F2) or index,alignment
    ///     (0,5, 1,-8:F2)
    /// </summary>
    private static bool IsValidFormatSpecifier(ReadOnlySpan<char> content)
    {
        // Examples: "12", "1:N2" and "0,5" return true. "" and "A1B2" return false, because only
        // digits, an alignment or a colon may follow the leading digits.
        if (content.Length == 0)
            return false;

        // Must start with digit
        if (content[0] < '0' || content[0] > '9')
            return false;

        // Scan forward to check if all chars before colon (or end) are digits
        int i = 0;
        // Advances i past the leading digit run; i then points at the first non-digit or at the
        // end.
        while (i < content.Length && content[i] >= '0' && content[i] <= '9')
            i++;

        // If we reached the end, it's index-only format
        if (i == content.Length)
            return true;

        // If we're at a colon, check if we have at least one digit before it
        if (i > 0 && i < content.Length && content[i] == ':')
            return true;

        // An alignment such as ",5" or ",-5" may follow the index, then the end or a colon
        if (content[i] == ',')
        {
            // After the comma come an optional minus, at least one digit, then the end or a colon:
            // "0,5" and "1,-8:F2" pass, while "0," and "0,x" fail because j never moves past
            // digitsStart.
            int j = i + 1;
            if (j < content.Length && content[j] == '-')
                j++;
            int digitsStart = j;
            while (j < content.Length && content[j] >= '0' && content[j] <= '9')
                j++;
            if (j > digitsStart && (j == content.Length || content[j] == ':'))
                return true;
        }

        // Any other character after the index, e.g. the 'A' in "1A2B", rejects the group, and
        // EscapeGuidBracesInFormat then doubles its braces.
        return false;
    }


    private string GetFileNameFromFilePath(string callerFilePath)
    {
        // Drops directory and extension, so "/src/Rig.cs" gives "Rig" for the first prefix slot.
        return Path.GetFileNameWithoutExtension(callerFilePath);
    }

    /// <summary>
    /// Wraps an existing ILog; the stack boundary and fallback prefix are fixed here for the
    /// instance's lifetime.
    /// </summary>
    public Log4NetLogger(ILog logger)
    {
        _logger = logger.Logger;
        _callerStackBoundaryDeclaringType = typeof(Log4NetLogger);
        // The prefix comes from the log4net logger's name, not from a file path, and is used only
        // when a call supplies no caller path.
        _sourcePrefix = Path.GetFileNameWithoutExtension(_logger.Name);
    }

    public Log4NetLogger(string name)
    {
        // Resolves the named logger in the repository tied to the assembly that contains this
        // class, since GetExecutingAssembly returns the assembly of the running code.
        _logger = LogManager.GetLogger(Assembly.GetExecutingAssembly(), name).Logger;
        _callerStackBoundaryDeclaringType = typeof(Log4NetLogger);
        _sourcePrefix = Path.GetFileNameWithoutExtension(name);
    }

    public override void Trace(
        StringIfNotFormattableStringAdapter message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        // The level is checked first, so disabled Trace calls do no prefix or formatting work.
        if (!IsTraceEnabled)
            return;

        var formattedMessage = AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        // Trace writes only to log4net; unlike the other levels it raises no base-class event.
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Trace, formattedMessage, null);
    }

    public override void Trace(
        Exception e,
        StringIfNotFormattableStringAdapter message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsTraceEnabled)
            return;

        var formattedMessage = AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Trace, formattedMessage, e);
    }

    // FormattableString overloads - deferred formatting (only formats when log4net renders)
    public override void Trace(
        FormattableString message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsTraceEnabled)
            return;

        // Arguments are only packed here; the text is built when log4net renders the event.
        var deferredMessage = CreateDeferredMessage(message, callerLineNumber, methodName, callerFilePath);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Trace, deferredMessage, null);
    }

    public override void Trace(
        Exception e,
        FormattableString message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsTraceEnabled)
            return;

        var deferredMessage = CreateDeferredMessage(message, callerLineNumber, methodName, callerFilePath);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Trace, deferredMessage, e);
    }

    public override void Debug(
        StringIfNotFormattableStringAdapter message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsDebugEnabled)
            return;

        var formattedMessage = AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Debug, formattedMessage, null);
        // Subscribers receive the same prefixed text that was handed to log4net, after log4net has
        // processed the entry.
        RaiseOnDebug(formattedMessage, null);
    }

    public override void Debug(
        Exception e,
        StringIfNotFormattableStringAdapter message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsDebugEnabled)
            return;

        var formattedMessage = AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Debug, formattedMessage, e);
        RaiseOnDebug(formattedMessage, e);
    }

    // FormattableString overloads - deferred formatting (only formats when log4net renders)
    public override void Debug(
        FormattableString message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsDebugEnabled)
            return;

        var deferredMessage = CreateDeferredMessage(message, callerLineNumber, methodName, callerFilePath);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Debug, deferredMessage, null);
        // ToString formats the message here for the event, so an enabled Debug call is formatted
        // at least once whatever log4net does; disabled levels have already returned above.
        RaiseOnDebug(deferredMessage.ToString(), null);
    }

    public override void Debug(
        Exception e,
        FormattableString message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsDebugEnabled)
            return;

        var deferredMessage = CreateDeferredMessage(message, callerLineNumber, methodName, callerFilePath);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Debug, deferredMessage, e);
        RaiseOnDebug(deferredMessage.ToString(), e);
    }


    public override void Debug(
        Exception e,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsDebugEnabled)
            return;

        // Exception-only overload: the prefix is built from caller info alone, and the exception
        // carries the detail.
        var formattedMessage = AddPrefix(methodName, callerFilePath, callerLineNumber);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Debug, formattedMessage, e);
        RaiseOnDebug(formattedMessage, e);
    }

    public override void Error(
        StringIfNotFormattableStringAdapter message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsErrorEnabled)
            return;

        var formattedMessage = AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Error, formattedMessage, null);
        // Error events receive the same text and exception that went to log4net, raised after the
        // Log call.
        RaiseOnError(formattedMessage, null);
    }

    public override void Error(
        Exception e,
        StringIfNotFormattableStringAdapter message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsErrorEnabled)
            return;

        var formattedMessage = AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Error, formattedMessage, e);
        RaiseOnError(formattedMessage, e);
    }

    /// <summary>
    /// Conditional on DEBUG, so calls to this method are removed from builds that do not define
    /// that symbol.
    /// </summary>
    [Conditional("DEBUG")]
    private static void BreakIfDebugger()
    {
        // Returns when no debugger is attached or a break is already in progress.
        if (_inBreakIfDebugger || !Debugger.IsAttached) return;

        try
        {
            _inBreakIfDebugger = true;
            // The flag is set before breaking, so a call made while the break is in progress
            // returns at the check above.
            Debugger.Break();
        }
        finally
        {
            // Cleared in finally, so the flag resets even if Break throws and later calls can
            // break again.
            _inBreakIfDebugger = false;
        }
    }

    // FormattableString overloads - deferred formatting (only formats when log4net renders)
    public override void Error(
        FormattableString message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsErrorEnabled)
            return;

        var deferredMessage = CreateDeferredMessage(message, callerLineNumber, methodName, callerFilePath);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Error, deferredMessage, null);
        // The event text is built by ToString after the log4net call, with the same prefix and
        // arguments.
        RaiseOnError(deferredMessage.ToString(), null);
    }

    public override void Error(
        Exception e,
        FormattableString message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsErrorEnabled)
            return;

        var deferredMessage = CreateDeferredMessage(message, callerLineNumber, methodName, callerFilePath);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Error, deferredMessage, e);
        RaiseOnError(deferredMessage.ToString(), e);
    }

    public override void Error(
        Exception e,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsErrorEnabled)
            return;

        var formattedMessage = AddPrefix(methodName, callerFilePath, callerLineNumber);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Error, formattedMessage, e);
        // Error events for exception-only calls carry the caller prefix text, with the exception
        // passed alongside.
        RaiseOnError(formattedMessage, e);
    }

    public override void Fatal(
        StringIfNotFormattableStringAdapter message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsFatalEnabled)
            return;

        var formattedMessage = AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Fatal, formattedMessage, null);
        // Fatal follows the same order as the other levels: level check, prefixed write to
        // log4net, then the event.
        RaiseOnFatal(formattedMessage, null);
    }

    public override void Fatal(
        Exception e,
        StringIfNotFormattableStringAdapter message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsFatalEnabled)
            return;

        var formattedMessage = AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Fatal, formattedMessage, e);
        RaiseOnFatal(formattedMessage, e);
    }

    // FormattableString overloads - deferred formatting (only formats when log4net renders)
    public override void Fatal(
        FormattableString message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsFatalEnabled)
            return;

        var deferredMessage = CreateDeferredMessage(message, callerLineNumber, methodName, callerFilePath);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Fatal, deferredMessage, null);
        // Formatting for the event happens here only because IsFatalEnabled was true above.
        RaiseOnFatal(deferredMessage.ToString(), null);
    }

    public override void Fatal(
        Exception e,
        FormattableString message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsFatalEnabled)
            return;

        var deferredMessage = CreateDeferredMessage(message, callerLineNumber, methodName, callerFilePath);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Fatal, deferredMessage, e);
        RaiseOnFatal(deferredMessage.ToString(), e);
    }

    public override void Fatal(
        Exception e,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsFatalEnabled)
            return;

        var formattedMessage = AddPrefix(methodName, callerFilePath, callerLineNumber);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Fatal, formattedMessage, e);
        // Exception-only Fatal calls raise the event with the caller prefix text and the
        // exception.
        RaiseOnFatal(formattedMessage, e);
    }

    public override void Info(
        StringIfNotFormattableStringAdapter message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsInfoEnabled)
            return;

        var formattedMessage = AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Info, formattedMessage, null);
        // Info events receive the prefixed text that was written to log4net.
        RaiseOnInfo(formattedMessage, null);
    }

    public override void Info(
        Exception e,
        StringIfNotFormattableStringAdapter message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsInfoEnabled)
            return;

        var formattedMessage = AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Info, formattedMessage, e);
        RaiseOnInfo(formattedMessage, e);
    }

    // FormattableString overloads - deferred formatting (only formats when log4net renders)
    public override void Info(
        FormattableString message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsInfoEnabled)
            return;

        var deferredMessage = CreateDeferredMessage(message, callerLineNumber, methodName, callerFilePath);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Info, deferredMessage, null);
        // ToString formats the deferred message for the Info event after log4net has handled it.
        RaiseOnInfo(deferredMessage.ToString(), null);
    }

    public override void Info(
        Exception e,
        FormattableString message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsInfoEnabled)
            return;

        var deferredMessage = CreateDeferredMessage(message, callerLineNumber, methodName, callerFilePath);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Info, deferredMessage, e);
        RaiseOnInfo(deferredMessage.ToString(), e);
    }

    public override void Info(
        Exception e,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsInfoEnabled)
            return;

        var formattedMessage = AddPrefix(methodName, callerFilePath, callerLineNumber);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Info, formattedMessage, e);
        // Exception-only Info calls pass the caller prefix text and the exception to the event.
        RaiseOnInfo(formattedMessage, e);
    }

    public override void Warn(
        StringIfNotFormattableStringAdapter message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsWarnEnabled)
            return;

        var formattedMessage = AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Warn, formattedMessage, null);
        // Warn events receive the prefixed text that was written to log4net.
        RaiseOnWarn(formattedMessage, null);
    }

    public override void Warn(
        Exception e,
        StringIfNotFormattableStringAdapter message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsWarnEnabled)
            return;

        var formattedMessage = AddPrefix(message, methodName, callerFilePath, callerLineNumber);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Warn, formattedMessage, e);
        RaiseOnWarn(formattedMessage, e);
    }

    // FormattableString overloads - deferred formatting (only formats when log4net renders)
    public override void Warn(
        FormattableString message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsWarnEnabled)
            return;

        var deferredMessage = CreateDeferredMessage(message, callerLineNumber, methodName, callerFilePath);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Warn, deferredMessage, null);
        // ToString formats the deferred message for the Warn event after log4net has handled it.
        RaiseOnWarn(deferredMessage.ToString(), null);
    }

    public override void Warn(
        Exception e,
        FormattableString message,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsWarnEnabled)
            return;

        var deferredMessage = CreateDeferredMessage(message, callerLineNumber, methodName, callerFilePath);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Warn, deferredMessage, e);
        RaiseOnWarn(deferredMessage.ToString(), e);
    }

    public override void Warn(
        Exception e,
        [CallerLineNumber] int callerLineNumber = 0,
        [CallerMemberName] string? methodName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        if (!IsWarnEnabled)
            return;

        var formattedMessage = AddPrefix(methodName, callerFilePath, callerLineNumber);
        _logger!.Log(_callerStackBoundaryDeclaringType, Level.Warn, formattedMessage, e);
        // Exception-only Warn calls pass the caller prefix text and the exception to the event.
        RaiseOnWarn(formattedMessage, e);
    }

    /// <summary>
    /// Each property queries log4net on every call, so a change to the configured levels takes
    /// effect on the next logging call.
    /// </summary>
    public override bool IsTraceEnabled => _logger!.IsEnabledFor(Level.Trace);

    public override bool IsDebugEnabled => _logger!.IsEnabledFor(Level.Debug);

    public override bool IsErrorEnabled => _logger!.IsEnabledFor(Level.Error);

    public override bool IsFatalEnabled => _logger!.IsEnabledFor(Level.Fatal);

    public override bool IsInfoEnabled => _logger!.IsEnabledFor(Level.Info);

    /// <summary>
    /// Warn is the last of the six checks; each logging overload reads its level's property before
    /// doing any work.
    /// </summary>
    public override bool IsWarnEnabled => _logger!.IsEnabledFor(Level.Warn);
}
