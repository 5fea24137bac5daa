/*
 * Declares the value sets that video code uses to report why a failure happened and to pick how a
 * frame size is given, plus a contract for workflow rules that are registered and later disposed.
 * The error enum gives several reasons a second name that holds the same number, so the two names
 * compare equal.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Video
{
    /// <summary>
    /// Members take values in declaration order, starting at zero. Inserting a member before the
    /// end shifts every later number, including the aliases below that copy those numbers.
    /// </summary>
    public enum VideoErrorEnum {
        Unknown,
        NotEnoughSystemResources,
        FailedToFindVideoSource,
        FailedToFindAudioSource,
        FailedToOpenAudioSource,
        CouldNotFindMediaLooksScreenCaptureFilter,
        CouldNotFindADirectshowFilter,
        LargeFPSFluctuation,
        OutOfMemory,
        PointGreyMissingSDK,
        DeviceLost,
        DriverProblem,
        DeviceNeedsUpdate,
        FailedToReadParameterFromDevice,
        FailedToWriteParameterToDevice,
        FailedToRunCommandOnDevice,
        BadIpOrSubnetConfiguration,
        FailedToOpenVideoSource,
        FailedToStartVideoSource,
        FailedToStopVideoSource,
        FailedToCloseVideoSource,
        MissingDataAtStart,
        FailedToGatherData,
        TriggerCallbackTimeout,
        FailedToStopWhenIntervalFull,
        GigECameraPacketSizeTooLarge,
        CameraNeedsApplicationRestart,

        // Reasons that only the video error messages (MelraLin.Video.Common.VideoError) name.
        FailedToCreateVideoPipelineFilters,
        CaptureInProgress,
        WaitForVideoFramesTimeout,
        MissingVideoCodec,
        BadDotNetEnvironment,
        MissingCaptureSdk,

        // Other names the video error messages use for the reasons above.
        UnknownError = Unknown,
        /// <summary>
        /// Each alias has the same value as its target, so Enum.ToString on such a value may return
        /// either name.
        /// </summary>
        NoConnectionWithVideoFeeder = DeviceLost,
        FailedToConnect = FailedToOpenVideoSource,
        FailedToStartCapture = FailedToStartVideoSource,
        FailedToStopCapture = FailedToStopVideoSource,
        FailedToClose = FailedToCloseVideoSource,
        FailedToConnectNetwork = BadIpOrSubnetConfiguration,
        MissingScreenCaptureFilter = CouldNotFindMediaLooksScreenCaptureFilter,
        MissingDirectShowVideoFilter = CouldNotFindADirectshowFilter,
        PointGreySDKnotInstalled = PointGreyMissingSDK,
        CaptureDriverProblemError = DriverProblem,
        SoftwareUpdateRequired = DeviceNeedsUpdate,
        MissingDataAtStartOfCapture = MissingDataAtStart,
        WaitForVideoFramesFailed = FailedToGatherData,
        StopCaptureFailedIntervalFull = FailedToStopWhenIntervalFull,
    }

    public enum VideoResizeSizeTypeEnum
    {
        /// <summary>
        /// None is zero, so a default or unset field reads as no resize.
        /// </summary>
        None,
        Absolute,
        Percentage,       
        SpecificDimension,
    }
}
namespace MelraLin.MotionCatalyst.DomainModel.Workflow
{
    public interface IWorkflowRule : System.IDisposable {
        void Register();
    }
}
