/*
 * Exception raised when a launch monitor is not connected, with the usual message and
 * inner-exception constructors plus the protected serialization constructor that rebuilds it from
 * SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace MelraLin.Collect.LaunchMonitor.Foresight.Usb
{
    [Serializable]
    public class LaunchMonitorNotConnectedException : Exception
    {
        /// <summary>
        /// The parameterless form supplies a fixed default message.
        /// </summary>
        public LaunchMonitorNotConnectedException() :
            base("Launch Monitor not connected")
        {
        }

        public LaunchMonitorNotConnectedException(string message)
            : base(message)
        {
        }

        public LaunchMonitorNotConnectedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected LaunchMonitorNotConnectedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
