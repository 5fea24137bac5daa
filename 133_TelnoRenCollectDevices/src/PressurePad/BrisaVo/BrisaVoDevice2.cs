/*
 * Drives a BrisaVo pressure mat through the vendor device object, with settings built from
 * defaults, an optional calibration zip and the application's pressure pad settings.
 * LoadDefinitionFile reads a zip whose .mxd entry replaces the device settings and whose .csv,
 * .mxb and .mxc entries supply transformation, box and sensor calibration. After that it reapplies
 * the application's sample rate and calibration flag and restores the COM port. Start takes the
 * mat geometry from the configured motion plate version, sizes the device and starts batch
 * acquisition. Read then drains all buffered frames, spreads their timestamps between the previous
 * batch and the current time, and turns each frame into a mirrored, doubled integer grid.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Ionic.Zlib;
using ZalreTro;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.Model.Common;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Time;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Math;

namespace TelnoRen.Collect.Devices.PressurePad.BrisaVo
{
    /// <summary>
    /// Pressure pad driver for the BrisaVo mat. Live frames are read in batch mode and turned into
    /// timestamped samples, and calibration comes from a per-serial-number zip file.
    /// </summary>
    public class BrisaVoDevice2 : PPDeviceBase
    {
        private const string CalibrationFolderName = "BrisaVo";

        /// <summary>
        /// Seconds of frames the batch buffer holds; OverrideDeviceSettingsWithAppSettings
        /// multiplies it by the sample rate.
        /// </summary>
        private const int BufferDurationSeconds = 5;
        private const int DefaultGain = 1;

        private const int DefaultbytesPerSensel = 2;

        /// <summary>
        /// Serializes Start and Stop; Read does not take it.
        /// </summary>
        private readonly object _syncState = new object();

        private bool _isInitialized = false;
        /// <summary>
        /// Set on each Start from the motion plate version and used by Read for frame mapping and
        /// cell spacing.
        /// </summary>
        private PressurePadVersion _currentPressurePadVersion;

        private readonly BrisaVoDevice _device;
        private readonly IBrisaVoConnectivity _connectivity;
        private readonly IBrisaVoSerialNumberReader _serialNumberReader;
        private readonly HardwareSettings _hwSettings;
        private readonly PressurePadSettings _ppSettings;
        /// <summary>
        /// Timestamp of the last sample Read handed out, so the next batch continues from it; null
        /// until the first non-empty batch, and only Read writes it.
        /// </summary>
        private TimeSpan? _lastSampleTime;

        public BrisaVoDevice2(String comPort, IBrisaVoConnectivity connectivity, IBrisaVoSerialNumberReader serialNumberReader, HardwareSettings hwSettings)
            : base(PressurePadDeviceType.BrisaVo)
        {
            if (hwSettings == null)
            {
                throw new ArgumentNullException("hwSettings");
            }

            _connectivity = connectivity;
            _serialNumberReader = serialNumberReader;
            _hwSettings = hwSettings;

            // This must be assigned before GetDefaultSettings runs, because that method reads the
            // sample rate and calibration flag from it.
            _ppSettings = hwSettings.PressurePad;

            var defaultSettings = GetDefaultSettings(comPort);
            _device = new BrisaVoDevice(defaultSettings);

            // Connectivity may be null; then no connection-change events are raised.
            if (connectivity != null)
            {
                connectivity.DeviceAdded += (sender, args) => RaiseIsDeviceConnectedChanged();
                connectivity.DeviceRemoved += (sender, args) => RaiseIsDeviceConnectedChanged();
            }
        }

        private BrisaVoSettings GetDefaultSettings(string comPort)
        {
            // The 64 by 32 size is only a starting value; Start overwrites device and frame size
            // from the pad version.
            var result = new BrisaVoSettings(comPort, new Size(64, 32), DefaultbytesPerSensel)
            {
                Gain = DefaultGain,
                BytesPerSensel = DefaultbytesPerSensel,
                PortName = comPort
            };
            OverrideDeviceSettingsWithAppSettings(result, _ppSettings.SampleRate, _ppSettings.UseCalibration);
            return result;
        }

        public String ComPort
        {
            get
            {
                // Reads and writes the port on the current settings object, so it follows any
                // settings replacement made by a definition file.
                return _device == null || _device.Settings == null ? null : _device.Settings.PortName;
            }
            set
            {
                if (_device != null && _device.Settings != null)
                {
                    _device.Settings.PortName = value;
                }
                else
                {
                    Log.Collect.Error("BrisaVoDevice2.ComPort.set: Error setting COM port because device object or settings object is null. Is it being disposed? Could be a bug.");
                }
            }
        }

        private static void OverrideDeviceSettingsWithAppSettings(BrisaVoSettings mexSettings, int sampleRate, bool useCalibration)
        {
            // Batch mode is forced whatever a loaded definition file set.
            mexSettings.ReadingMode = MexReadingMode.Batch;
            mexSettings.BatchModeFPS = sampleRate;
            // Buffer size in frames: at 100 Hz it holds 500 frames, five seconds.
            mexSettings.BatchModeBufferSize = sampleRate * BufferDurationSeconds;
            mexSettings.WriteCalibrated = useCalibration;
        }

        public override LoadDefinitionFileResult LoadDefinitionFile(FileInfo calibrationZipFile)
        {
            Log.Collect.Debug("BrisaVoDevice2.LoadDefinitionFile(): Loading definition file.");

            if (_device == null || _device.Settings == null)
            {
                return LoadDefinitionFileResult.DeviceNotReady;
            }

            // Calibration, box calibration and transformation are cleared first, so a missing file
            // or failed load leaves no stale calibration and reports the file as not loaded.
            IsDefinitionFileLoaded = false;
            _device.Settings.BoxCal = null;
            _device.Settings.Cal = null;
            _device.Settings.TransformMask = null;
            var comPort = ComPort; // Save the connected old path. LoadSettingsFromFile or OverrideCalibrationAndTransformationSettingsIfAvailable might overwrite it (bug in BrisaVo?).
            try
            {
                if (!calibrationZipFile.Exists)
                {
                    return LoadDefinitionFileResult.FileNotFound;
                }

                using (var definitionZipFile = ZipFile.Read(calibrationZipFile.FullName))
                {
                    // The .mxd entry may replace the whole settings object, so calibration and
                    // transformation are attached afterwards, to the new object.
                    LoadSettingsFromFile(definitionZipFile, _device, _ppSettings);
                    OverrideCalibrationAndTransformationSettingsIfAvailable(definitionZipFile, _device);
                }
                // The definition file's own mode, rate and calibration flag give way to the
                // application's settings.
                OverrideDeviceSettingsWithAppSettings(_device.Settings, _ppSettings.SampleRate, _ppSettings.UseCalibration);
                _device.Settings.PortName = comPort; // LoadSettingsFromFile or OverrideCalibrationAndTransformationSettingsIfAvailable may have overwritten it..
                IsDefinitionFileLoaded = true;
                return LoadDefinitionFileResult.Success;
            }
            catch (Exception e)
            {
                // This also covers an .mxd whose settings are not BrisaVoSettings, which fails the
                // cast in LoadSettingsFromFile.
                Log.Collect.Error("BrisaVoDevice2.LoadDefinitionFile(): " + e);
                return LoadDefinitionFileResult.UnexpectedError;
            }
        }

        public override void UnloadDefinitionFile()
        {
            Log.Collect.Info("BrisaVoDevice2.UnloadDefinitionFile(): Loading default settings.");
            if (Measuring)
            {
                Stop();
            }

            // Fresh defaults drop any loaded calibration but keep the current port.
            _device.Settings = GetDefaultSettings(_device.Settings.PortName);
            IsDefinitionFileLoaded = false;
        }

        private static void LoadSettingsFromFile(ZipFile zipFile, BrisaVoDevice device, PressurePadSettings ppSettings)
        {
            if (zipFile == null || device == null || ppSettings == null)
            {
                return;
            }

            // Only the first .mxd entry is used; with none, or if it yields no device, the current
            // settings stay as they were.
            var filenameEntry = zipFile.EntryFileNames.FirstOrDefault((filename) => Path.GetExtension(filename) == ".mxd");
            if (filenameEntry == null)
            {
                return;
            }

            using (var stream = zipFile[filenameEntry].OpenReader())
            {
                var acquisitionDevice = AAcquisitionDevice.loadFromStream(stream);
                if (acquisitionDevice == null)
                {
                    return;
                }

                // The file's settings object replaces the device's settings as a whole, so the
                // port and calibration on it come from the file until the caller overrides them.
                device.Settings = (BrisaVoSettings)acquisitionDevice.Settings;
                OverrideDeviceSettingsWithAppSettings(device.Settings, ppSettings.SampleRate, ppSettings.UseCalibration);
            }
        }

        private void OverrideCalibrationAndTransformationSettingsIfAvailable(ZipFile definitionZipFile, BrisaVoDevice device)
        {
            if (definitionZipFile == null || device == null)
            {
                return;
            }

            // The .csv transformation loads only when the installed transformation is enabled; box
            // and sensor calibration are always attempted.
            if (_ppSettings.UseInstalledTransformation)
            {
                LoadTransformation(definitionZipFile);
            }
            LoadBoxCalibration(definitionZipFile);
            LoadSensorCalibration(definitionZipFile);
        }

        public override FileInfo GetInstalledDefinitionFileInfo(DirectoryInfo hardwareCalibrationDirectory)
        {
            var serialNumber = GetSerialNumber();
            if (String.IsNullOrEmpty(serialNumber))
            {
                Log.Collect.Info("BrisaVoDevice2.GetInstalledDefinitionFileInfo(): No serial number available, using a dummy number to generate a non-existing FileInfo.");
                serialNumber = "NoSerial";
            }

            // The path is the BrisaVo subfolder plus MeX_Calibration_ and the serial with a .zip
            // extension. The NoSerial fallback names a file meant not to exist, so
            // LoadDefinitionFile answers FileNotFound.
            var calibrationFilename = GetCalibrationFilename(serialNumber);
            var fileinfo = hardwareCalibrationDirectory.GetSubdirectoryInfo(CalibrationFolderName).GetFileInfo(calibrationFilename);
            return fileinfo;
        }

        public override string GetSerialNumber()
        {
            // The serial number is looked up by the reader for the current COM port.
            return _serialNumberReader.GetSerialNumber(ComPort);
        }

        public override void SetDeviceAddress(string address)
        {
            Log.Collect.Debug("BrisaVoDevice2.SetDeviceAddress(): Setting new COM port: " + address);
            ComPort = address;
        }

        public override String DeviceAddress
        {
            get
            {
                return ComPort;
            }
        }

        public override bool IsInitialized
        {
            get
            {
                return _isInitialized;
            }
        }

        public override bool IsSerialNumberSupported
        {
            get
            {
                return true;
            }
        }

        private static string GetCalibrationFilename(string serialNumber)
        {
            var filename = String.Format(@"MeX_Calibration_{0}.zip", serialNumber);
            return filename;
        }

        public override bool IsDeviceConnectedEventSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsDefinitionFileLoaded
        {
            get;
            protected set;
        }

        public override bool IsDefinitionFileEnabled
        {
            get
            {
                // Mirrors WriteCalibrated, which OverrideDeviceSettingsWithAppSettings also sets
                // from UseCalibration.
                return _device != null && _device.Settings.WriteCalibrated;
            }
            set
            {
                if (_device != null && _device.Settings != null)
                {
                    _device.Settings.WriteCalibrated = value;
                }
            }
        }

        public override bool IsDeviceConnected
        {
            get
            {
                // True when any BrisaVo COM port is available, not only the one in ComPort.
                return _connectivity.GetAvailableDeviceComPortNames().Any();
            }
        }

        private IPressureSample FrameToPressureSample(IDataFrame f, TimeSpan time)
        {
            // The revision-specific frame mapping runs when no transformation mask is loaded or
            // the installed transformation is disabled; a loaded mask is relied on only when both
            // hold.
            if (_device.Settings.TransformMask == null || !_ppSettings.UseInstalledTransformation)
            {
                f = BrisaVoFrameMapping2.MapFrameByRevision(f, _currentPressurePadVersion);
            }

            var dim = _device.Settings.DeviceSize;
            // The grid is sized from DeviceSize, which Start set from the same pad version.
            var buffer = FrameToDataBuffer(f, dim);
            return new PressureSample(buffer, _currentPressurePadVersion.CellSpacing, time);
        }

        private int[,] FrameToDataBuffer(IDataFrame f, Size deviceSize)
        {
            // The buffer is indexed by row then column, so j walks the height and i the width.
            var buffer = new int[deviceSize.Height, deviceSize.Width];
            for (var i = 0; i < deviceSize.Width; i++)
            {
                for (var j = 0; j < deviceSize.Height; j++)
                {
                    var mappedI = i;
                    var mappedJ = j;

                    if (_ppSettings.FlippedX)
                    {
                        mappedI = deviceSize.Width - 1 - mappedI;
                    }

                    if (_ppSettings.FlippedY)
                    {
                        mappedJ = deviceSize.Height - 1 - mappedJ;
                    }
                    
                    // The column is always mirrored once more after the optional flips, so with
                    // FlippedX the columns end up in the frame's own order. Example: width 64, i =
                    // 0 reads column 63 by default and column 0 with FlippedX.
                    mappedI = deviceSize.Width - 1 - mappedI;
                    
                    // Each raw value is doubled and converted to an integer.
                    buffer[j, i] = Convert.ToInt32(
                        2 * f.getData(mappedI, mappedJ)
                        );
                }
            }
            return buffer;
        }

        public override void Start()
        {
            lock (_syncState)
            {
                // A repeated Start while measuring is ignored.
                if (Measuring)
                {
                    return;
                }

                _currentPressurePadVersion = GetCurrentPressurePadVersion();
                // An unsupported pad version throws here, outside the try block, so the exception
                // reaches the caller before anything is started.
                SetDeviceSizeSettings(_currentPressurePadVersion);

                try
                {
                    Log.Collect.Debug("BrisaVoDevice2.Start: BrisaVo device starts measuring.");

                    // A result of -1 from initialize means failure; the method then returns
                    // without starting, setting Measuring or firing a state change.
                    if (_device.initialize() == -1)
                    {
                        Log.Collect.ErrorFormat("BrisaVoDevice2.Start(): Error starting device. Error message: {0}\nStacktrace: {1}",
                                                _device.LastError.Message, _device.LastError);
                        return;
                    }

                    _device.start();
                    Measuring = true;
                }
                catch (Exception e)
                {
                    Log.Collect.Error("BrisaVoDevice2.Start(): " + e);
                }

                try
                {
                    // Reached after a successful start and also after a start that threw and was
                    // logged; if a state-change handler throws, Measuring is reset to false.
                    FireStateChanged(PPDeviceState.Running);
                }
                catch (Exception e)
                {
                    Log.Collect.Debug("BrisaVoDevice2.StartMeasuring: BrisaVo device can't start measuring: " + e);
                    Measuring = false;
                }
            }
        }

        private void SetDeviceSizeSettings(PressurePadVersion pressurePadVersion)
        {
            switch (pressurePadVersion.Version)
            {
                // Only versions 2, 3, 4 and 6 are accepted.
                case 2:
                case 3:
                case 4:
                case 6:
                    break;
                default:
                    throw new NotSupportedException("PressurePadVersion " + pressurePadVersion.Version + " is not supported/implemented by BrisaVoDevice2.");
            }

            // Columns become the width and rows the height, for both device and frame size.
            var deviceResolution = new Size(pressurePadVersion.Columns, pressurePadVersion.Rows);
            _device.Settings.DeviceSize = deviceResolution;
            _device.Settings.FrameSize = deviceResolution;
        }

        private PressurePadVersion GetCurrentPressurePadVersion()
        {
            var motionPlateSpecification = MotionPlateSpecifications.GetFromVersionNumber(_hwSettings.MotionPlateVersion);
            var result = motionPlateSpecification.PressurePad;
            return result;
        }

        public override void Stop()
        {
            lock (_syncState)
            {
                try
                {
                    Log.Collect.Info("BrisaVoDevice2.StopMeasuring: BrisaVo device stops measuring.");
                    // Stop also disconnects the device; Start calls initialize again before each
                    // start.
                    _device.stop();
                    _device.disconnect();
                    
                    Measuring = false;
                    FireStateChanged(PPDeviceState.Stopping);
                }
                catch (Exception e)
                {
                    // If stopping throws, the error is logged, Measuring keeps its value and no
                    // Stopping state is fired.
                    Log.Collect.Error("BrisaVoDevice2.StopMeasuring: Error stopping BrisaVoDevice2.\n" + e);
                }
            }
        }


        public override bool IsDefinitionFileSupported
        {
            get
            {
                return true;
            }
        }

        public override PressurePadDeviceType DeviceType
        {
            get
            {
                return PressurePadDeviceType.BrisaVo;
            }
        }

        public override IList<IPressureSample> Read()
        {
            var list = new List<IPressureSample>();
            // Outside the Active and Stabilizing states the call returns null without reading.
            if (_device.DeviceState != AcquisitionDeviceState.Active
                && _device.DeviceState != AcquisitionDeviceState.Stabilizing) // Stabilizing seems to denote a bit longer period where frames are not stable yet, and thus "active". 
            {
                return null;
            }

            try
            {
                var start = TimeUtils.SafeTickCount;
                var frames = _device.getAll();
                var end = TimeUtils.SafeTickCount;
                // The batch is stamped at the midpoint of the getAll call: with ticks at 1000 ms
                // before and 1010 ms after, t is 1005 ms.
                var t = TimeSpan.FromTicks((start + end).Ticks / 2);
                // No frames also yields null, not an empty list.
                if (frames == null || frames.Length == 0)
                {
                    return null;
                }
                
                for (var i = 0; i < frames.Length; i++)
                {
                    var frame = frames[i];
                    // A null frame marks that the device has stopped; frames before it are kept
                    // and the rest dropped.
                    if (frame == null)
                    {
                        Log.Collect.Info("BrisaVoDevice2.Read(): Device signalled it has stopped.");
                        break;
                    }                    
                    // Stamps are spread over the full batch length, including any frames after a
                    // null one.
                    var sampleTime = GetSampleTime(i, frames.Length, _lastSampleTime, t);
                    list.Add(FrameToPressureSample(frame, sampleTime));
                }

                var lastSample = list.LastOrDefault();
                if (lastSample != null)
                {
                    // The newest stamp is kept so the next batch starts its spread from here.
                    _lastSampleTime = lastSample.TimeStamp;
                }
            }
            catch (ImproperDeviceStateException ex)
            {
                var msg = "Read error due to device in wrong state: " + _device.DeviceState;
                Log.Collect.Error("BrisaVoDevice2.Read failed: " + msg);
                FireError(PPErrorType.Connection, msg, ex);
                Stop();
            }
            catch (Exception ex)
            {
                var msg = "Read error due to unknown error\n " + ex;
                Log.Collect.Error("BrisaVoDevice2.Read failed: " + msg);
                FireError(PPErrorType.Unknown, msg, ex);
                Stop();
            }
            return list;
        }

        private TimeSpan GetSampleTime(int i, int framesCount, TimeSpan? lastSampleTime, TimeSpan now)
        {
            // For the first batch there is no previous stamp, so one is placed before now by the
            // frame count times a per-frame duration derived from the Delay setting.
            if (!lastSampleTime.HasValue)
            {
                var duration = TimeSpan.FromMilliseconds(_device.Settings.Delay * 10000);
                lastSampleTime = now - TimeSpan.FromTicks(framesCount * duration.Ticks);
            }
            // Frames are spread over framesCount+1 points between the previous stamp and now, with
            // point 0 at the previous stamp and the last frame at now. For example, with 4 frames
            // from 0 to 50 ms the frames get 12.5, 25, 37.5 and 50 ms.
            var numSamples = framesCount + 1;
            var sampleTime = MathUtils.Lerp(i + 1, 0, numSamples - 1, lastSampleTime.Value.Ticks, now.Ticks);
            var result = TimeSpan.FromTicks(Convert.ToInt64(sampleTime));
            return result;
        }

        public override void ResetDevice()
        {
        }

        /// <summary>
        /// Only raises Initializing and sets the flag; the hardware is opened later by Start.
        /// </summary>
        public override void Initialize()
        {
            FireStateChanged(PPDeviceState.Initializing);
            _isInitialized = true;
        }

        public override bool IsDriverInstalled
        {
            get
            {
                return true;
            }
        }
        public override bool IsLibraryInstalled
        {
             get
             {
                 return true;
             }
        }

        public override string Name
        {
            get
            {
                return CalibrationFolderName;
            }
        }

        public override void Dispose()
        {
            // Clears the initialized flag without touching the device object.
            Log.Collect.Info("BrisaVoDevice2.Dispose: Disposing BrisaVoDevice2.");
            _isInitialized = false;
        }


        public void LoadTransformation(ZipFile definitionZipFile)
        {
            // Stops a running measurement first, then loads the mask from the first .csv entry,
            // leaving the mask unchanged when there is none.
            if (_device == null || definitionZipFile == null)
            {
                return;
            }
            if (Measuring)
            {
                Stop();
            }

            var filenameEntry = definitionZipFile.EntryFileNames.FirstOrDefault((path) => Path.GetExtension(path) == ".csv");
            if (filenameEntry == null)
            {
                return;
            }

            using (var entryStream = definitionZipFile[filenameEntry].OpenReader())
            {
                _device.Settings.TransformMask = TransformationMask.loadFromCSV(entryStream);
            }
        }

        private void LoadBoxCalibration(ZipFile definitionZipFile)
        {
            // Same pattern as LoadTransformation for the first .mxb entry, which becomes the box
            // calibration.
            if (_device == null || definitionZipFile == null)
            {
                return;
            }
            if (Measuring)
            {
                Stop();
            }

            var filenameEntry = definitionZipFile.EntryFileNames.FirstOrDefault((path) => Path.GetExtension(path) == ".mxb");
            if (filenameEntry == null)
            {
                return;
            }

            using (var entryStream = definitionZipFile[filenameEntry].OpenReader())
            {
                _device.Settings.BoxCal = BoxCalibration.loadFromFile(entryStream);
            }
        }

        private void LoadSensorCalibration(ZipFile definitionZipFile)
        {
            // Same pattern for the first .mxc entry, which becomes the sensor calibration.
            if (_device == null || definitionZipFile == null)
            {
                return;
            }
            if (Measuring)
            {
                Stop();
            }

            var filenameEntry = definitionZipFile.EntryFileNames.FirstOrDefault((path) => Path.GetExtension(path) == ".mxc");
            if (filenameEntry == null)
            {
                return;
            }

            using (var entryStream = definitionZipFile[filenameEntry].OpenReader())
            {
                _device.Settings.Cal = Calibration.loadFromFile(entryStream);
            }
        }
    }
}
