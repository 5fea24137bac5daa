using System;

namespace ZalreTro
{
    /// <summary>
    /// Exception thrown when device responded in unexpected way.
    /// </summary>
    public class UnexpectedDeviceResponseException : Exception
    {
        /// <summary>
        /// Thrown when the device responds in an unexpected way.
        /// </summary>
        public UnexpectedDeviceResponseException()
            : base("Device responded in unexpected way.")
        {
        }

        public UnexpectedDeviceResponseException(string msg)
            : base(msg)
        {
        }
    }
}
