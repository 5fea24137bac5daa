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
        uS
    }

    /// <summary>
    /// Hardware version of sensor.
    /// </summary>
    [Serializable]
    //DO NOT REMOVE EVEN IF DEPRECATED
    public enum BrisaVoDeviceVersion : int {
        /// <summary>
        /// Versioin 2 32x32 sensor.
        /// </summary>
        MeX32V2,
        /// <summary>
        /// Versioin 3 32x32 sensor,  with built in gain and offset control.
        /// </summary>
        MeX32V3,
        /// <summary>
        /// Version 4 32x32 sensor.
        /// </summary>
        MeX32V4,
        /// <summary>
        /// Version 4 64x64 sensor.
        /// </summary>
        MeX64V4,
        /// <summary>
        /// Device that appears to be compatible with BrisaVo.
        /// </summary>
        AnyCompatibleDevice,
        /// <summary>
        /// Device that is deemed incompatible with BrisaVo.
        /// </summary>
        IncompatibleDevice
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

    /// <summary>
    /// Defines what environment time stamps are taken from
    /// </summary>
    public enum MexTimeControl : int {
        /// <summary>
        /// Standard currently utilizes System.DateTime which is optimized for precisison controlled
        /// environments.
        /// </summary>
        Standard,
        /// <summary>
        /// Multimedia utilizes what a TimeKeeper class that is specifically meant to be synchronized
        /// with another time generator such as a video timecode to allow for as close of a capture
        /// time to the representative video image as possible.
        /// </summary>
        Multimedia
    }
}
