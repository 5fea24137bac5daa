/*
 * Carries a device error category, an optional message, and an exception field that stays null
 * unless it is assigned after construction.
 */
using System;

namespace TelnoRen.Collect.NI
{
    public class NIDeviceError
    {
        public NIDeviceException Exception;
        public NIDeviceErrorType ErrorType;
        public string Message;

        public NIDeviceError(NIDeviceErrorType invalidConfigurationDeviceSerials, string message = null)
        {
            ErrorType = invalidConfigurationDeviceSerials;
            Message = message;
        }
    }
}
