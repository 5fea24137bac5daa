/*
 * Lists the reasons an NI device configuration can fail, with Unknown as the default.
 */
using MelraLin.Collect.Core;
using NationalInstruments.DAQmx;
using TelnoRen.Services.Logging;

namespace MelraLin.Collect.NI;

public enum NIDeviceErrorType
{
    /// <summary>
    /// Zero, so a default NIDeviceError reports this.
    /// </summary>
    Unknown = 0,

    InvalidConfigurationDeviceSerials = 1,

    InvalidConfigurationNoMatchingDevicesFound = 2,

    InvalidConfigurationDevicesDidNotPassTest = 3,

    UnknownConfigurationError = 4,

    TooManyDevicesConnected = 5,

    FailedToDetectConfiguration = 6
}
