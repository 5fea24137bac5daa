/*
 * Defines the capture model's exceptions: a plain base exception and a sealed subclass that
 * carries a category enum, optional details attached through AddData, and optional user-facing
 * title and explanation text. Every instance uses the enum name as its message, so callers tell
 * cases apart through ExceptionType rather than by parsing text. The static factories fill the
 * friendly text from CaptureDeviceBusyExplainer, and the two Get methods fall back to generic
 * wording when that text is absent.
 */
using MelraLin.Utils.Extensions;

namespace TelnoRen.Model.Capture;

public sealed class CaptureModelExceptionType : CaptureModelException
{
    public CaptureModelExceptionType(CaptureModelExceptionTypeEnum exceptionType, string details) : base(exceptionType.ToString())
    {
        ExceptionType = exceptionType;
        this.AddData(exceptionType, nameof(exceptionType));
        // Null or empty details are not attached, so the one-argument constructor adds only the
        // enum entry.
        if (!string.IsNullOrEmpty(details))
            this.AddData(details, nameof(details));
    }
    /// <summary>
    /// Same as the first constructor, but keeps e as the inner exception.
    /// </summary>
    public CaptureModelExceptionType(Exception e, CaptureModelExceptionTypeEnum exceptionType, string details) : base(exceptionType.ToString(), e)
    {
        ExceptionType = exceptionType;
        this.AddData(exceptionType, nameof(exceptionType));
        if (!string.IsNullOrEmpty(details))
            this.AddData(details, nameof(details));
    }

    public CaptureModelExceptionType(CaptureModelExceptionTypeEnum exceptionType) : this(exceptionType, null)
    {
    }

    public CaptureModelExceptionTypeEnum ExceptionType { get; }

    /// <summary>
    /// The init accessor is private, so only object initializers inside this class can set it. The
    /// public constructors leave it null, and GetShortTitle then uses its fallback.
    /// </summary>
    public string? FriendlyTitle { get; private init; }
    public string? FriendlyExplanation { get; private init; }

    /// <summary>Factory for the case where the device is busy doing something else.</summary>
    public static CaptureModelExceptionType DeviceBusy(string deviceName) =>
        new(CaptureModelExceptionTypeEnum.DeviceBusy, deviceName)
        {
            FriendlyTitle = CaptureDeviceBusyExplainer.Title,
            FriendlyExplanation = CaptureDeviceBusyExplainer.Describe(deviceName),
        };

    /// <summary>Variant of <see cref="DeviceBusy"/> for when the device is still calibrating.</summary>
    public static CaptureModelExceptionType DeviceStillCalibrating(string deviceName) =>
        new(CaptureModelExceptionTypeEnum.DeviceBusy, deviceName)
        {
            FriendlyTitle = CaptureDeviceBusyExplainer.StillCalibratingTitle,
            FriendlyExplanation = CaptureDeviceBusyExplainer.DescribeStillCalibrating(deviceName),
        };

    /// <summary>Falls back to a generic capture failure when no friendly explanation is set.</summary>
    public string GetShortTitle() => FriendlyTitle ?? "Could not start capture";

    /// <summary>
    /// A null FriendlyExplanation, as left by the public constructors, yields this generic text.
    /// </summary>
    public string GetFriendlyExplanation() => FriendlyExplanation ?? "The capture could not be started. Check your sensors and try again.";
}

public class CaptureModelException : Exception
{
    public CaptureModelException(string message) : base(message) { }
    public CaptureModelException(string message, Exception e) : base(message, e) { }
}
