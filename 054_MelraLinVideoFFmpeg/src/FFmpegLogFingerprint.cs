using System;
using System.Text.RegularExpressions;

namespace MelraLin.Video.FFmpeg;

/// <summary>
/// Produces a stable, low-cardinality signature for an FFmpeg log line.
/// </summary>
public static partial class FFmpegLogFingerprint
{
    /// <summary>
    /// Used when a line carries no <c>[component]</c> prefix.
    /// </summary>
    private const string NoComponent = "(none)";

    /// <summary>
    /// Stands in for every variable portion of a message.
    /// </summary>
    private const string Number = "#";

    /// <summary>
    /// This is the first element of every fingerprint, so these signatures can be told apart from
    /// other kinds.
    /// </summary>
    private const string Kind = "ffmpeg-log";

    /// <param name="logLine">Trimmed line content without the line feed.</param>
    public static string[] Create(string logLine)
    {
        ArgumentNullException.ThrowIfNull(logLine);

        var component = NoComponent;
        var message = logLine;

        // A line like "[h264_nvenc @ 0x1a2b] msg" gives the component "h264_nvenc". The name stops
        // at whitespace, so the address is not part of it.
        var prefix = ComponentPrefix().Match(logLine);
        if (prefix.Success)
        {
            component = prefix.Groups["name"].Value;
            message = logLine[prefix.Length..];
        }

        return [Kind, component, Template(WithoutVendorDetail(component, message))];
    }

    /// <summary>
    /// Removes vendor detail from a message so that similar failures share one signature.
    /// </summary>
    /// <remarks>
    /// For NVENC components the message is cut right after the native result code
    /// written as <c>(-##):</c>, dropping the vendor's explanation that follows it.
    /// </remarks>
    private static string WithoutVendorDetail(string component, string message)
    {
        message = message.Replace("<non-printable data omitted>", string.Empty, StringComparison.Ordinal);

        if (component.EndsWith("_nvenc", StringComparison.Ordinal))
        {
            var code = NvencErrorCode().Match(message);
            if (code.Success)
            {
                // The cut is kept just after the code, so "... failed (-22): long text" becomes
                // "... failed (-22):", and Digits later turns that into "(#):".
                message = message[..(code.Index + code.Length)];
            }
        }

        return message;
    }

    /// <summary>
    /// <paramref name="message"/> with each variable run of characters replaced.
    /// </summary>
    /// <remarks>
    /// Addresses, sizes and hexadecimal values are replaced before plain numbers so that
    /// each of them is collapsed as a single placeholder rather than several.
    /// </remarks>
    private static string Template(string message)
    {
        // The order matters. If Digits ran first, "1920x1080" or "0x1a2b3c" would break into
        // several placeholders instead of one.
        var template = Address().Replace(message, Number);
        template = Size().Replace(template, Number);
        template = HexValue().Replace(template, Number);
        template = Digits().Replace(template, Number);
        return Whitespace().Replace(template, " ").Trim();
    }

    [GeneratedRegex(@"^\s*\[(?<name>[^\]\s]+)[^\]]*\]\s*")]
    private static partial Regex ComponentPrefix();

    [GeneratedRegex(@"@\s*(?:0x)?[0-9A-Fa-f]{6,}\b")]
    private static partial Regex Address();

    [GeneratedRegex(@"\b\d+x\d+\b")]
    private static partial Regex Size();

    /// <summary>
    /// Bare hex needs 8 or more characters and at least one digit, so ordinary words made only of
    /// the letters a to f are left alone.
    /// </summary>
    [GeneratedRegex(@"\b0x[0-9A-Fa-f]+\b|\b(?=[0-9A-Fa-f]*\d)[0-9A-Fa-f]{8,}\b")]
    private static partial Regex HexValue();

    /// <summary>
    /// The lookbehind keeps digits inside identifiers such as "h264" or "x265" as they are, so
    /// codec names survive templating.
    /// </summary>
    [GeneratedRegex(@"(?<![A-Za-z_\d])[-+]?\d+(?:\.\d+)?")]
    private static partial Regex Digits();

    [GeneratedRegex(@"\s+")]
    private static partial Regex Whitespace();

    [GeneratedRegex(@"\(-?\d+\):")]
    private static partial Regex NvencErrorCode();
}
