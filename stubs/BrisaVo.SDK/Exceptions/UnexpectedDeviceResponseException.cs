// Stand-in for the BrisaVo SDK (pressure-mat device SDK): the error the SDK raises when a device does not answer as expected.
using System;

namespace BrisaVo.SDK.Exceptions
{
    public class UnexpectedDeviceResponseException : Exception
    {
        public UnexpectedDeviceResponseException(string message) : base(message)
        {
        }
    }
}
