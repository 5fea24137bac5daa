using System;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace ZalreTro {
    /// <summary>
    /// Signature to report setting changes.
    /// </summary>
    /// <param name="sender">Sender of event.</param>
    /// <param name="e">Event arugments.</param>
    public delegate void SettingsChangedHandler(Object sender, SettingsChangedEventArgs e);

    /// <summary>
    /// State of aquisition device.
    /// </summary>
    public enum AcquisitionDeviceState : int {
        /// <summary>
        /// Resources not have been initialized.
        /// </summary>
        Uninitialized,
        /// <summary>
        /// Resources are being initialized.
        /// </summary>
        Initializing,
        /// <summary>
        /// Completed resource initialization.
        /// </summary>
        Initialized,
        /// <summary>
        /// Process to get frames is starting.
        /// </summary>
        Starting,
        /// <summary>
        /// Process to get frames started.
        /// </summary>
        Started,
        /// <summary>
        /// Process to get frames is stopping.
        /// </summary>
        Stopping,
        /// <summary>
        /// Disconnect cleanup is in process.
        /// </summary>
        Disconnecting,
        /// <summary>
        /// Something has gone wrong.
        /// </summary>
        Error
    }

    /// <summary>
    /// Units of data acquired.
    /// </summary>
    [Serializable]
    public enum BrisaVoDataUnits : int {
        /// <summary>
        /// Raw, unprocesssed values.
        /// </summary>
        RAW,
        /// <summary>
        /// PSI.
        /// </summary>
        PSI,
        /// <summary>
        /// mm of Mercury.
        /// </summary>
        mmHg,
        /// <summary>
        /// mm of Water.
        /// </summary>
        mmH2O,
        /// <summary>
        /// Pressure in kilopascals
        /// </summary>
        kPa,
        /// <summary>
        /// Pressure in atmospheres
        /// </summary>
        atm,
        /// <summary>
        /// Conductance in microsiemens (MapPlugin only).
        /// </summary>
        uS,
        /// <summary>
        /// Calibrated pressure, in the units of the calibration.
        /// </summary>
        Calibrated,
        /// <summary>
        /// Conductance in microsiemens after correction, ready for box calibration.
        /// </summary>
        CorrecteduS
    }

    /// <summary>
    /// Units of measurement used during calibration.
    /// </summary>
    [Serializable]
    public enum BrisaVoPressureUnits : int {
        /// <summary>
        /// PSI.
        /// </summary>
        PSI,
        /// <summary>
        /// mm of Mercury.
        /// </summary>
        mmHg,
        /// <summary>
        /// mm of Water.
        /// </summary>
        mmH2O,
        /// <summary>
        /// Pressure in kilopascals.
        /// </summary>
        kPa,
        /// <summary>
        /// Pressure in atmospheres.
        /// </summary>
        atm
    }

    /// <summary>
    /// Algorith for reading frames.
    /// </summary>
    [Serializable]
    public enum MexReadingMode : int {
        /// <summary>
        /// Batch method (e.g. buffer.ReadOne) consumes many distinct bytes sent by driver.
        /// </summary>
        Batch,
        /// <summary>
        /// Single Frame method (e.g. buffer. ReadFrame) reads only the current frame (if the
        /// buffer has two frames in it, the last one is returned and the other is discarded).
        /// </summary>
        SingleFrame
    }

    /// <summary>
    /// Serialization formats.
    /// </summary>
    public enum MxSerializationType : int {
        /// <summary>
        /// Binary serialization.
        /// </summary>
        Binary,
        /// <summary>
        /// XML serialization.
        /// </summary>
        Xml
    }
}
