// Stand-in for the BrisaVo SDK (pressure-mat device SDK): the error the SDK raises for a call the device's state does not allow.
using System;

namespace BrisaVo.SDK.Exceptions
{
    public class ImproperDeviceStateException : Exception
    {
        public ImproperDeviceStateException(string message) : base(message)
        {
        }
    }
}
