/*
 * Describes video errors: a kind, the Exception behind it and a friendly explanation. It also
 * defines owners that raise errors on a dispatcher thread and types that report only an error
 * kind.
 */
using System;

using TelnoRen.Utilities.Threads.CustomDispatcher;

namespace TelnoRen.Video.Interfaces
{
    /// <summary>
    /// Unknown is 0 and the default. Several aliases share one value; for example,
    /// CouldNotConnectToAudioSource, AudioSourceRendering and MissingAudioInput are all one value.
    /// For such a value, Enum.ToString returns one of its names, and the name it returns is not
    /// specified.
    /// </summary>
    public enum VideoErrorEnum
    {
        Unknown,
        NotEnoughSystemResources,
        CouldNotConnectToVideoSource,
        CouldNotConnectToAudioSource,
        CouldNotFindMediaLooksScreenCaptureFilter,
        CouldNotFindADirectshowFilter,
        LargeFPSFluctuation,
        OutOfMemory,
        DroppingFrames,
        PointGreyMissingSDK,
        DeviceLost,
        DriverProblem,

        // The same errors under the names the DirectShow graphs (168) use (aliases).
        CaptureInitialization = CouldNotConnectToVideoSource,
        AudioSourceRendering = CouldNotConnectToAudioSource,
        FilterMissing = CouldNotFindADirectshowFilter,
        InsufficientSystemResources = NotEnoughSystemResources,
        HighDroppedFrameRate = DroppingFrames,

        // The screen capture's names (117; aliases): no microphone could be connected, the screen capture source is missing.
        MissingAudioInput = CouldNotConnectToAudioSource,
        MissingVideoInput = CouldNotFindMediaLooksScreenCaptureFilter
    }

    public interface IVideoError
    {
        VideoErrorEnum ErrorType { get; set; }
        Exception Exception { get; set; }
        string ToString();
        string FriendlyExplanation { get; }
    }

    /// <summary>
    /// An error owner also handles window messages. FireError takes an error to report, Error
    /// delivers a sender and the IVideoError to subscribers, and DispatcherThread exposes the
    /// thread it runs on.
    /// </summary>
    public interface IVideoErrorOwner
        : IWindowMessageHandler
    {
        event Action<object,IVideoError> Error;

        void FireError(IVideoError videoError);

        System.Threading.Thread DispatcherThread { get; }
    }

    /// <summary>
    /// A read-only view of just the error kind, unlike IVideoError, where ErrorType can be set.
    /// </summary>
    public interface IVideoErrorType
    {
        VideoErrorEnum ErrorType { get; }
    }
}
