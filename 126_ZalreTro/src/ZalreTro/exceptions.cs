using System;

namespace ZalreTro
{
    /// <summary>
    /// Operation is failed because a device can not be locked.
    /// </summary>
    /// <example>
    /// This happens when BrisaVoPro 4.X issues a lock but another application is already controlling the device.
    /// </example>
    /// <remarks>
    /// Inherits Exception.
    /// </remarks>
    public class ImproperDeviceStateException : Exception
    {
        /// <summary>
        /// Creates an exception without an error message.
        /// </summary>
        public ImproperDeviceStateException()
            : base("Device can not be locked.")
        { }
        /// <summary>
        /// Creates an exception with an error message.
        /// </summary>
        public ImproperDeviceStateException(string msg)
            : base(msg)
        { }
    }

    /// <summary>
    /// Operation could not be completed, since calibrations are not compatible.
    /// </summary>
    /// <example>
    /// Trying to set ForceCalibration property to a PressureCalibration instance or to null.
    /// </example>
    /// <remarks>
    /// Inherits Exception.
    /// </remarks>
    public class IncompatibleCalibrationException : Exception
    {
        /// <summary>
        /// Creates an exception without an error message.
        /// </summary>
        public IncompatibleCalibrationException()
            : base("Incompatible calibration assigned.")
        { }
        /// <summary>
        /// Creates an exception with an error message.
        /// </summary>
        public IncompatibleCalibrationException(string msg)
            : base(msg)
        { }
    }

    /// <summary>
    /// Device selected is not compatible with current sensor model.
    /// </summary>
    /// <remarks>
    /// Inherits Exception
    /// </remarks>
    public class IncompatibleDeviceException : Exception
    {
        /// <summary>
        /// Creates an exception with basic error message.
        /// </summary>
        public IncompatibleDeviceException()
            : base("Device is incompatible with a sensor.")
        { }
    }
    /// <summary>
    /// Frame is incompatible with settings a session is based on.
    /// </summary>
    /// <remarks>
    /// Inherits Exception.
    /// </remarks>
    public class IncompatibleFrameException : Exception
    {
        /// <summary>
        /// Creates an exception without an error message.
        /// </summary>
        public IncompatibleFrameException()
            : base("Incompatible frame.")
        { }
        /// <summary>
        /// Creates an exception with an error message.
        /// </summary>
        public IncompatibleFrameException(string msg)
            : base(msg)
        { }
    }
}
