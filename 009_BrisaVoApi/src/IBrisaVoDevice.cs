using System;
using JetBrains.Annotations;
using BrisaVo.SDK;

namespace BrisaVo.Api
{
    /// <summary>
    /// Device API interface.
    /// </summary>
    public interface IBrisaVoDevice
    {
        #region ----- Properties -----

        /// <summary>
        /// Device settings.
        /// </summary>
        [NotNull]
        IBrisaVoSettings Settings { get; }

        /// <summary>
        /// Device state.
        /// </summary>
        AcquisitionDeviceState State { get; }

        /// <summary>
        /// Last exception that occured.
        /// </summary>
        Exception LastError { get; }

        #endregion

        #region ----- Common Info -----

        /// <summary>
        /// Gets device serial number.
        /// </summary>
        string GetSerialNumber();

        /// <summary>
        /// Gets device firmware version.
        /// </summary>
        string GetFirmwareVersion();

        #endregion

        #region ----- Batch Start and Stop -----

        /// <summary>
        /// <para>
        /// Starts batch of frames acquisition. <see cref="IDataFrame"/>s can be
        /// obtained after this step using <see cref="GetLast"/> and
        /// <see cref="GetAll"/>.
        /// </para>
        /// </summary>
        /// <returns><c>true</c> if batch successfully started and <c>false</c> if batch
        /// was not started due to an error.</returns>
        bool StartBatch();

        /// <summary>
        /// Stops the object acquisition.
        /// </summary>
        void StopBatch();

        #endregion

        #region ----- Single Frame Reading -----

        /// <summary>
        /// <para>
        /// Read a single dataFrame from a device and convert it into a
        /// <see cref="IDataFrame"/> structure.
        /// </para>
        /// </summary>
        /// <returns><see cref="IDataFrame"/> if successfull, otherwise <c>null</c>.</returns>
        IDataFrame ReadOne();

        /// <summary>
        /// <para>
        /// Gets the last read frame. Used in "Batch Start and Read" mode
        /// after calling the <see cref="StartBatch" /> method.</para>
        /// </summary>
        /// <returns><see cref="IDataFrame"/> instance if successful,
        /// otherwise <c>null</c>.</returns>
        IDataFrame GetLast();
        
        /// <summary>
        /// Returns all frames received from devices.
        /// </summary>
        /// <returns>Array with frames.</returns>
        IDataFrame[] GetAll();

        #endregion
        
        #region ----- Connection -----

        /// <summary>
        /// <para>
        /// Connects to serial port on the address that is specified
        /// in devices settings.
        /// </para>
        /// </summary>
        /// <returns><c>true</c> if connection is successfully. Otherwise,
        /// <c>false</c>. In latter case you can get a concrete exception
        /// by using <see cref="LastError"/> property.</returns>
        bool Connect();

        /// <summary>
        /// Disconnects from serial port.
        /// </summary>
        void Disconnect();

        #endregion
    }
}
