/*
 * An exception for video capture worker failures that records the reason, the video source and the
 * instance number, and sorts the reason into a broader error type. All three constructors do the
 * same setup: they set the properties, derive ErrorType from the reason, and pass each value with
 * its property name to AddData. Keep the three in step when adding a field. The message is the
 * reason name, optionally followed by ": " and the given text.
 */
using System;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace MelraLin.Video.Common;

public sealed class VideoCaptureWorkerException : VideoException
{
    public enum VideoCaptureExceptionTypeEnum
    {
        FailedToOpen,
        MissingDataAtStart,
        FailedToGatherData,
        TriggerCallbackTimeout,
        FailedToClose,
        FailedToStart,
        FailedToStop, 
        FailedToStopWhenIntervalFull
    }

    /// <summary>
    /// Reason has a public setter, but changing it later leaves ErrorType and the value handed to
    /// AddData at construction unchanged.
    /// </summary>
    public VideoCaptureExceptionTypeEnum Reason { get; set; }

    public long InstanceNumber { get; }

    public VideoSource VideoSource { get; }

    public VideoCaptureWorkerException(VideoCaptureExceptionTypeEnum reason, Exception innerException, VideoSource videoSource, long instanceNumber) : base(reason.ToString(), innerException)
    {
        Reason = reason;
        ErrorType = GetErrorType(reason);
        VideoSource = videoSource;
        InstanceNumber = instanceNumber;

        this.AddData(Reason, nameof(Reason));
        this.AddData(VideoSource, nameof(VideoSource));
        this.AddData(InstanceNumber, nameof(InstanceNumber));
    }

    /// <summary>
    /// Message example: FailedToStop with "timeout" gives "FailedToStop: timeout".
    /// </summary>
    public VideoCaptureWorkerException(VideoCaptureExceptionTypeEnum reason, string errorMessage, Exception innerException, VideoSource videoSource, long instanceNumber) : base($"{reason}: {errorMessage}", innerException)
    {
        Reason = reason;
        ErrorType = GetErrorType(reason);
        VideoSource = videoSource;
        InstanceNumber = instanceNumber;

        this.AddData(Reason, nameof(Reason));
        this.AddData(VideoSource, nameof(VideoSource));
        this.AddData(InstanceNumber, nameof(InstanceNumber));
    }

    public VideoCaptureWorkerException(VideoCaptureExceptionTypeEnum reason, VideoSource videoSource, long instanceNumber) : base(reason.ToString())
    {
        Reason = reason;
        ErrorType = GetErrorType(reason);
        VideoSource = videoSource;
        InstanceNumber = instanceNumber;

        this.AddData(Reason, nameof(Reason));
        this.AddData(VideoSource, nameof(VideoSource));
        this.AddData(InstanceNumber, nameof(InstanceNumber));
    }

    /// <summary>
    /// Only FailedToOpen and FailedToStart map to TriggerError. Every other reason, including
    /// TriggerCallbackTimeout, maps to Unknown.
    /// </summary>
    private VideoErrorEnum GetErrorType(VideoCaptureExceptionTypeEnum exceptionType)
    {
        if (exceptionType == VideoCaptureExceptionTypeEnum.FailedToOpen || exceptionType == VideoCaptureExceptionTypeEnum.FailedToStart)
        {
            return VideoErrorEnum.TriggerError;
        }

        return VideoErrorEnum.Unknown;
    }
}
