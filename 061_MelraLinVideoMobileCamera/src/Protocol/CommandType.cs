namespace MelraLin.Video.MobileCamera.Protocol;

/// <summary>
/// Command types that can be sent from Developer Station to mobile device.
/// </summary>
public enum CommandType
{
    /// <summary>
    /// Starts preview streaming.
    /// </summary>
    StartPreview,

    /// <summary>
    /// Stops preview streaming.
    /// </summary>
    StopPreview,

    /// <summary>
    /// Starts recording to device storage.
    /// </summary>
    StartRecording,

    /// <summary>
    /// Stops recording.
    /// </summary>
    StopRecording,

    /// <summary>
    /// Sets camera resolution.
    /// </summary>
    SetResolution,

    /// <summary>
    /// Sets video frame rate.
    /// </summary>
    SetFrameRate,

    /// <summary>
    /// Sets quality preset.
    /// </summary>
    SetQuality,

    /// <summary>
    /// Requests device status update.
    /// </summary>
    RequestStatus,

    /// <summary>
    /// Requests list of files on device storage.
    /// </summary>
    RequestFileList,

    /// <summary>
    /// Transfers a file from device to Developer Station.
    /// </summary>
    TransferFile,

    /// <summary>
    /// Deletes a file from device storage.
    /// </summary>
    DeleteFile,

    /// <summary>
    /// Sets ring buffer parameters.
    /// </summary>
    SetRingBufferParams,

    /// <summary>
    /// Sets audio trigger parameters for ring buffer dump.
    /// </summary>
    SetAudioTriggerParams,

    /// <summary>
    /// Requests that the device produce a keyframe as soon as possible.
    /// </summary>
    RequestKeyframe,

    /// <summary>
    /// Executes the device's configured trigger action.
    /// </summary>
    Trigger,

    /// <summary>
    /// Tells connected devices that this Developer Station instance is going away.
    /// </summary>
    ServerShutdown,

    /// <summary>
    /// Lightweight keepalive probe.
    /// </summary>
    Ping,

    /// <summary>
    /// Sets manual exposure compensation.
    /// </summary>
    SetExposure,

    /// <summary>
    /// Sets manual white balance.
    /// </summary>
    SetWhiteBalance,

    /// <summary>
    /// Switches the active camera codec.
    /// </summary>
    SelectCodec,

    /// <summary>
    /// Pushes health metric thresholds to the device.
    /// </summary>
    SetHealthThresholds,
}
