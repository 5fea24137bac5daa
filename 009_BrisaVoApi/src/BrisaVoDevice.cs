/*
 * Wraps an SDK device and forwards identity, connection and acquisition calls to it. Each frame it
 * hands out first passes through a frame processor that the constructor builds from the device's
 * settings. Batch and single reads write the reading mode into those shared settings before
 * reading, and the Settings wrapper edits the same settings object. Connect stores any exception
 * it catches, and LastError reports that before the device's own error.
 */
using System;
using JetBrains.Annotations;
using BrisaVo.SDK;
using BrisaVo.SDK.Api;
using BrisaVo.SDK.Models;
using Device = BrisaVo.SDK.Devices.IDevice;
using MexException = BrisaVo.SDK.Exceptions.MexException;

namespace BrisaVo.Api
{
    /// <summary>
    /// Device API.
    /// </summary>
    public class BrisaVoDevice : IBrisaVoDevice
    {
        #region ----- Services -----

        /// <summary>
        /// Built once in the constructor from the device's settings, then applied in place to every
        /// frame returned by ReadOne, GetLast and GetAll.
        /// </summary>
        private readonly IFrameProcessor _frameProcessor;

        #endregion

        #region ----- Fields -----
        
        /// <summary>
        /// Written only by Connect, which clears it at the start of each call, so it holds at most
        /// the failure of the latest Connect.
        /// </summary>
        private Exception _lastException;

        #endregion

        #region ----- Properties -----

        internal Device Origin { get; set; }

        #endregion

        #region ----- Lifecycle -----

        internal BrisaVoDevice([NotNull] Device device)
        {
            Origin = device;

            // The settings are cast to MexSettings, so a device with another settings type throws
            // InvalidCastException here; the wrapper keeps that same object, so edits through
            // Settings reach the device.
            Settings = new BrisaVoSettings((SDK.Devices.MexSettings)device.Settings);
            var factory = SdkServiceLocator.FrameProcessorFactory();
            _frameProcessor = factory.Create(device.Settings);
        }

        #endregion

        #region ----- Public API -----

        /// <inheritdoc />
        public string GetSerialNumber()
        {
            return Origin.GetSerialNumber();
        }

        /// <inheritdoc />
        public string GetFirmwareVersion()
        {
            return Origin.GetFirmwareVersion();
        }

        /// <inheritdoc />
        public static IBrisaVoDeviceInfo GetDeviceInfo(string portName)
        {
            // Static, so it needs no connected device; it uses the same factory argument as
            // BrisaVoDeviceLocalPortFinder and checks only the named port.
            var finder = SdkServiceLocator.DevicePortFinderFactory()
                .Create(false);
            return new BrisaVoDeviceInfo(finder.CheckPort(portName));
        }



        /// <inheritdoc />
        public IBrisaVoSettings Settings { get; }

        /// <inheritdoc />
        public Exception LastError
        {
            get
            {
                // A stored Connect failure wins; otherwise the device's own error is returned, or
                // null when there is no device.
                if (_lastException != null) return _lastException;
                return Origin?.LastError;
            }
        }

        /// <inheritdoc />
        public AcquisitionDeviceState State => Origin.DeviceState;

        #endregion

        #region ----- Batch Start and Stop -----

        /// <inheritdoc />
        public bool StartBatch()
        {
            // The mode must be set before start() so the device begins in batch mode; only a
            // return code of zero counts as success.
            Origin.Settings.ReadingMode = SDK.Devices.MexReadingMode.Batch;
            var result = Origin.start();
            return result == 0;
        }

        /// <inheritdoc />
        public void StopBatch()
        {
            Origin?.Stop();
        }

        #endregion

        #region ----- Single Frame Reading -----

        /// <inheritdoc />
        public IDataFrame ReadOne()
        {
            // The finally block runs StopSingle even when the read throws or StartSingle reports
            // failure.
            try
            {
                if (!StartSingle()) return null;
                // Process turns a null frame from the device into a null result instead of calling
                // the processor.
                return Process(Origin.ReadOne());
            }
            finally
            {
                StopSingle();
            }
        }

        /// <inheritdoc />
        public IDataFrame GetLast()
        {
            return Process(Origin.getLast());
        }

        /// <inheritdoc />
        public IDataFrame[] GetAll()
        {
            // Frames are processed in place and the same array the device returned is handed back.
            var frames = Origin.GetAll();
            foreach (var f in frames)
            {
                _frameProcessor.Process(f);
            }
            return frames;
        }

        /// <summary>
        /// Performs pre-measurement configuration.
        /// </summary>
        /// <returns><c>true</c> if operation successful, othervise <c>false</c>.</returns>
        private bool StartSingle()
        {
            // Always reports success, so ReadOne's early null return is never taken through this
            // path.
            Origin.Settings.ReadingMode = SDK.Devices.MexReadingMode.Single;
            return true;
        }

        /// <summary>
        /// Runs the processor on a non-null frame and returns that same instance.
        /// </summary>
        private IDataFrame Process(IDataFrame frame)
        {
            if (frame == null) return null;
            _frameProcessor.Process(frame);
            return frame;
        }

        private void StopSingle()
        {
        }

        #endregion

        #region ----- Connection -----

        /// <inheritdoc />
        public bool Connect()
        {
            // Cleared first so an error from an earlier attempt is not reported after this call.
            _lastException = null;
            if (Origin == null) return false;

            try
            {
                Origin.Connect();
            }
            catch (MexException ex)
            {
                _lastException = ex;
                return false;
            }
            catch (Exception ex)
            {
                _lastException = ex;
                return false;
            }

            // Even without an exception, the result is true only when the device ends up in the
            // OPENED state.
            return Origin.DeviceState == AcquisitionDeviceState.OPENED;
        }

        /// <inheritdoc />
        public void Disconnect()
        {
            Origin?.Disconnect();
        }

        #endregion
    }
}
