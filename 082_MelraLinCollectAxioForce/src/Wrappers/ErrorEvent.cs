/*
 * Holds one SDK error event as a managed object. It is built either from the native struct or from
 * separate values.
 */
using MelraLin.Collect.AxioForce.PInvoke;

namespace MelraLin.Collect.AxioForce.Wrappers;

public sealed class ErrorEvent
{
    public ErrorEvent(ErrorEventC errorC)
    {
        // An empty native name becomes null, so callers can substitute a fallback with ??. The
        // second constructor stores the name as given, empty strings included.
        DeviceName = string.IsNullOrEmpty(errorC.DeviceName) ? null : errorC.DeviceName;
        ErrorCode = errorC.ErrorCode;
        Message = errorC.ErrorMessage;
        Timestamp = errorC.Timestamp;
        Severity = errorC.Severity;
    }

    public ErrorEvent(
        string? deviceName,
        int errorCode,
        string message,
        ulong timestamp,
        string severity)
    {
        DeviceName = deviceName;
        ErrorCode = errorCode;
        Message = message;
        Timestamp = timestamp;
        Severity = severity;
    }

    public string? DeviceName { get; }
    public int ErrorCode { get; }
    public string Message { get; }
    public ulong Timestamp { get; }
    public string Severity { get; }
}
