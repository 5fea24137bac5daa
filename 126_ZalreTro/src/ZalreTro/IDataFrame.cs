using System;

namespace ZalreTro {
    /// <summary>
    /// Data structures that implement IDataFrame store frame data. They also
    /// indicate the behavior that can be expected from a Device, although
    /// certain Device's do not yet observe this behavior.
    /// 
    /// The methods in the IDataFrame interface all are intended to be non blocking. As a consequence
    /// some of them will just return properties that are already known by the Frame.
    /// </summary>
    public interface IDataFrame {
        /// <summary>
        /// Set the value of a specific sensel.
        /// </summary>
        /// <param name="x">X coordinate.</param>
        /// <param name="y">Y coordinate.</param>
        /// <param name="value">Value to set.</param>
        void setData(int x, int y, ushort value);

        /// <summary>
        /// Return the exact time the frame was acquired, from the host clock.
        /// </summary>
        System.DateTime TimeStamp { get; }

        /// <summary>
        /// Make a duplicate of the current frame.
        /// </summary>
        /// <returns>Clone of this frame.</returns>
        IDataFrame Clone();

        /// <summary>
        /// Gets the height of the frame.
        /// </summary>
        int Height { get; }

        /// <summary>
        /// Width of frame.
        /// </summary>
        int Width { get; }

        /// <summary>
        /// Retrieve value associated with specific cell (sensel).
        /// </summary>
        /// <param name="x">X coordinate.</param>
        /// <param name="y">Y coordinate.</param>
        /// <returns>Value of sensel.</returns>
        ushort getData(int x, int y);

        /// <summary>
        /// Get all data values as an array.
        /// </summary>
        /// <returns>Data values.</returns>
        ushort[] getData();

        /// <summary>
        /// Apply rotation and/or a horizontal flip to the frame
        /// and return a copy.  This call is non blocking as the original frame will not be modified.
        /// </summary>
        /// <param name="rotateDegree">Degrees to rotate by.</param>
        /// <param name="flip">true to apply horizontal flip.</param>
        /// <returns>New frame with settings applied.</returns>
        IDataFrame transformFrame(int rotateDegree, bool flip);


        
        /// <summary>
        /// Scale (allows negative scale to invert scale -- e.g. in mxMap)
        /// </summary>
        double Scale { get; }

        /// <summary>
        /// Frame units (e.g. RAW).
        /// </summary>
        BrisaVoDataUnits Units { get; }

        /// <summary>
        /// Additional notes provided by driver for this frame.
        /// </summary>
        string Info { get; }

        /// <summary>
        /// Gain used during frame acquisition.
        /// </summary>
        int Gain { get; }

        /// <summary>
        /// Delay used during frame acquisition.
        /// </summary>
        int Delay { get; }

       
    }
}
