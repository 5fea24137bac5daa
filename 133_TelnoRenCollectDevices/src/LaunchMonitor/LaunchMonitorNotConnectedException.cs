/*
 * Defines the exception raised when an operation needs a launch monitor connection that isn't
 * there, with the usual constructor set.
 */
using System;

namespace TelnoRen.Collect.Devices.LaunchMonitor
{
    [Serializable]
    public class LaunchMonitorNotConnectedException : Exception
    {
        /// <summary>
        /// Supplies a fixed default message when the caller gives none.
        /// </summary>
        public LaunchMonitorNotConnectedException() : base("Launch Monitor not connected")
        {
        }


        public LaunchMonitorNotConnectedException(string message) : base(message)
        {
        }

        public LaunchMonitorNotConnectedException(string message, Exception inner) : base(message, inner)
        {
        }
        /// <summary>
        /// Rebuilds the exception from serialized data and pairs with the Serializable attribute.
        /// </summary>
        protected LaunchMonitorNotConnectedException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
