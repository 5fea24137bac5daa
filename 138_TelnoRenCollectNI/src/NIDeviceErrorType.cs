/*
 * Categories of NI device setup errors. Unknown is the zero default, so an unset value reads as
 * Unknown.
 */
namespace TelnoRen.Collect.NI
{
    public enum NIDeviceErrorType
    {
        Unknown,
        InvalidConfigurationDeviceSerials,
        InvalidConfigurationNoMatchingDevicesFound,
        InvalidConfigurationDevicesDidNotPassTest,
        UnknownConfigurationError,
        TooManyDevicesConnected,
        FailedToDetectConfiguration,
    }
}
