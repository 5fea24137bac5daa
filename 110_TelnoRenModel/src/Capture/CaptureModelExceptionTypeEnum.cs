/*
 * Six capture failure categories; FailedToStartBuffering is zero, the default value.
 */
namespace TelnoRen.Model.Capture;

public enum CaptureModelExceptionTypeEnum
{
    FailedToStartBuffering,
    NotEnoughData,
    NoDataSources,
    ConfigurationError,
    DeviceBusy,
    NoCaptureSourceEnabled
}
