/*
 * Defines an exception for launch-monitor data that falls short; its constructors only pass a
 * message and an inner exception on to the Exception base.
 */
using System;

namespace MelraLin.MotionCatalyst.DomainModel.Collect.LaunchMonitor
{
    [Serializable]
    public class InsufficientLaunchMonitorDataException : Exception
    {
        public InsufficientLaunchMonitorDataException()
        {
        }

        public InsufficientLaunchMonitorDataException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException so the underlying failure stays visible to
        /// whoever catches this one.
        /// </summary>
        public InsufficientLaunchMonitorDataException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
