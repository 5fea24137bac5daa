/*
 * Wraps a video failure as an error kind, an optional message and an optional exception, and turns
 * the kind into text for users. Errors built from an exception take their kind from it when it
 * carries one.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;

namespace MelraLin.Video.Common;

public sealed class VideoError : IVideoError
{
    /// <summary>
    /// Message and Exception stay null here.
    /// </summary>
    public VideoError(VideoErrorEnum error)
    {
        ErrorType = error;
    }

    public VideoError(VideoErrorEnum error, string message)
    {
        ErrorType = error;
        Message = message;
    }

    /// <summary>
    /// When the exception implements IVideoErrorType, its kind is used and the inner exception's
    /// message is preferred over its own; otherwise ErrorType keeps the enum's default value and
    /// only the exception's message is kept.
    /// </summary>
    public VideoError(Exception exception)
    {
        Exception = exception;
        if (exception is IVideoErrorType curve)
        {
            ErrorType = curve.ErrorType;
            Message = exception.InnerException?.Message ?? exception.Message;
        }
        else
        {
            Message = exception.Message;
        }
    }

    /// <summary>
    /// A public field, unlike the other members; set only by the constructors taking a message or
    /// an exception.
    /// </summary>
    public string Message;
    public Exception Exception { get; set; }
    public VideoErrorEnum ErrorType { get; set; }
    
    /// <summary>
    /// Includes the exception's own ToString text, with its type and message, only when an
    /// exception was given.
    /// </summary>
    public override string ToString()
    {
        return Exception == null
            ? $"VideoError({ErrorType})"
            : $"VideoError({ErrorType}): {Exception}";
    }

    /// <summary>
    /// Returns null for some kinds, so callers need a fallback text when it is missing.
    /// </summary>
    public string FriendlyExplanation
    {
        get
        {
            switch (ErrorType)
            {
                case VideoErrorEnum.UnknownError:
                    return
                        "An unknown error occurred, ensure the video source is supported.";

                case VideoErrorEnum.FailedToCreateVideoPipelineFilters:
                    return
                        "A problem occurred when trying to use multiple DV cameras.\nPlease ensure that DV cameras of the same brand/model are used and that there is at most 2 cameras connected to each firewire card.";

                case VideoErrorEnum.NoConnectionWithVideoFeeder:
                    return "The video device was disconnected. Please reconnect it.";

                case VideoErrorEnum.FailedToConnect:
                    return "Could not connect to a video input source.";

                case VideoErrorEnum.FailedToStartCapture:
                    return "Could not start capturing from the video source.";

                case VideoErrorEnum.FailedToStopCapture:
                    return "Could not stop capturing from the video source.";

                case VideoErrorEnum.FailedToClose:
                    return "Could not close the connection to the video source.";

                case VideoErrorEnum.CaptureInProgress:
                    return
                        "This camera is still busy with work that did not finish. Try again in a few seconds. Restart the application to use it again if it still fails.";

                case VideoErrorEnum.FailedToConnectNetwork:
                    return
                        "Could not connect to video source. Problem with camera IP configuration";

                case VideoErrorEnum.MissingScreenCaptureFilter:
                    return
                        "Could not find a critical program component (screen capture filter), please reinstall application.";

                case VideoErrorEnum.MissingDirectShowVideoFilter:
                    return
                        "Could not find a critical program component (DirectShow video filter), please reinstall application.";

                case VideoErrorEnum.PointGreySDKnotInstalled:
                    return
                        "PointGrey SDK not installed, it is not possible to configure a PointGrey camera if the PointGrey FlyCapture2 SDK is not installed. Please install the SDK.";

                // Message is appended as is; when it is null, C# string concatenation yields just
                // the leading sentence.
                case VideoErrorEnum.CaptureDriverProblemError:
                    return "A driver problem occurred. " + Message;

                // As with the driver case, the message follows the fixed sentence.
                case VideoErrorEnum.SoftwareUpdateRequired:
                    return "Device needs an update. " + Message;

                case VideoErrorEnum.MissingDataAtStartOfCapture:
                    return
                        "Missing data at the start of capture. The capture delay may be too long.";

                case VideoErrorEnum.WaitForVideoFramesFailed:
                    return
                        "Failed to gather video frames within the specified interval.";

                case VideoErrorEnum.WaitForVideoFramesTimeout:
                    return "Timeout waiting for video frames.";

                case VideoErrorEnum.StopCaptureFailedIntervalFull:
                    return "Failed to stop capture when interval was full.";

                // These three kinds have no text here and yield null.
                case VideoErrorEnum.MissingVideoCodec:
                case VideoErrorEnum.BadDotNetEnvironment:
                case VideoErrorEnum.MissingCaptureSdk:
                    return null;

                // Any kind the switch does not name falls back to a sentence ending in the enum
                // member's name.
                default:
                    return "An unexpected error occurred: " + ErrorType.ToString();
            }
        }
    }
}
