using System;

namespace ZalreTro {
    /// <summary>
    /// Implement IDevice interface to create a low level software driver to control hardware. Resource allocation
    /// should be performed within the constructor.
    /// </summary>
    public interface IDevice {
        /// <summary>
        /// Initialize the device.  This is a non blocking call, once it returns the device may still be initializing.
        /// (e.g. download firmware).
        /// </summary>
        /// <returns>Code from DeviceError.</returns>
        Int32 initialize();

        /// <summary>
        /// Disconnect device. This function should be called when
        /// done using the device. This should *not* be a duplicate of
        /// the stop method.  Disconnect state must be supported. Non blocking.
        /// </summary>
        /// <returns>Code from DeviceError.</returns>
        Int32 disconnect();

        
        /// <summary>
        /// Device's name. Set programatically by InstallerGenerator.  Used as Driver directory name, and other
        /// resource identification information.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Basic State of connection to device.
        /// </summary>
        AcquisitionDeviceState DeviceState { get; }

        /// <summary>
        /// Get the most recent error, by definition every method will return the
        /// DeviceError enum. If the call was not successful, it may be helpful to
        /// call getLastError and obtain a human-readable description of the problem.
        /// </summary>
        /// <returns>Exception object describing the fault</returns>
        Exception LastError { get; }

        /// <summary>
        /// Settings including capture parameters.
        /// </summary>
        DeviceSettings Settings { get; set; }

        /// <summary>
        /// Start a process that will eventually refresh the current frame buffer.
        /// Callable in any state, but the actual refresh engine is only started once.
        /// </summary>
        Int32 start();

        /// <summary>
        /// Attempt to end a device refresh.
        /// </summary>
        /// <returns>Code from DeviceError.</returns>
        Int32 stop();

        /// <summary>
        /// Number of IDataFrame's that are buffered for consumption.
        /// </summary>
        Int32 bufferCount();

        /// <summary>
        /// Clear currently acquired frame buffers. Non blocking.
        /// </summary>
        void clearBuffer();

        /// <summary>
        /// Read one frame.  Blocking call if start has not been called yet.
        /// </summary>
        IDataFrame readOne();
        /// <summary>
        /// Evaluate whether buffer can be retrieved by readOne without blocking.
        /// </summary>
        bool hasMore();

        /// <summary>
        /// Retrieve all current frames in buffer.  Non blocking.
        /// </summary>
        /// <returns>Array of IDataFrame; null if no frames are available.</returns>
        IDataFrame[] getAll();

        /// <summary>
        /// Retrieve the last acquired frame, without blocking. Non blocking.
        /// </summary>
        /// <returns>Null if no frames available.</returns>
        IDataFrame getLast();

        /// <summary>
        /// Retrieve the first frame in the buffer. Non blocking.
        /// </summary>
        /// <returns>Null if no frames available.</returns>
        IDataFrame getFirst();

        /// <summary>
        /// Create an copy of the Device that has the same settings but that can be
        /// started independently (e.g. it requires Initialize to be called).  If
        /// the Device requires a license, any Settings like serial numbers or
        /// activation codes are cloned.
        /// </summary>
        /// <returns>Copy of Device.</returns>
        IDevice CloneDevice();

    }
}
