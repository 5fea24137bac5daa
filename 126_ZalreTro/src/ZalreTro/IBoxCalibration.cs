using System;

namespace ZalreTro {
    /// <summary>
    /// Declaration of signature to signal calibration changes.
    /// </summary>
    /// <param name="sender">Sender of event.</param>
    /// <param name="e">Event arguments.</param>
    public delegate void CalibrationChangedHandler(object sender, EventArgs e);

    /// <summary>
    /// Implement IBoxCalibration to create a class that can perform a calibration. A simple implementation
    /// would calculate the average of all of the rezero pixels, and subtract that number off every pixel.
    /// </summary>
    public interface IBoxCalibration {
        /// <summary>
        /// Perform calibration on a data frame.
        /// </summary>
        /// <param name="frm">Frame to calibrate.</param>
        void calibrate(IDataFrame frm);

        /// <summary>
        /// Return the calibration type (Calibration class, histogram).
        /// </summary>
        string Name { get; }
    }
}
