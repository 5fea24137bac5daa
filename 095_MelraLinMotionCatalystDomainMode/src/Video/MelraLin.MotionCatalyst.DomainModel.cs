namespace MelraLin.MotionCatalyst.DomainModel.Video
{
    /// <summary>
    /// Members carry implicit values starting at zero, so Unknown is the default of an
    /// uninitialized field; inserting or reordering members shifts every later value and breaks any
    /// stored or compared numbers.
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
    }

    /// <summary>
    /// None is the zero value and the default.
    /// </summary>
    public enum VideoResizeSizeTypeEnum
    {
        None,
        Absolute,
        Percentage,       
        SpecificDimension,
    }
}
namespace MelraLin.MotionCatalyst.DomainModel.Workflow
{
    /// <summary>
    /// Implementers set up in Register and release what it acquired in Dispose.
    /// </summary>
    public interface IWorkflowRule : System.IDisposable {
        void Register();
    }
}
