/*
 * Wraps a native device library for one device handle: each public method forwards to a delegate
 * field, passing Handle first, and most do nothing or return a neutral value (false, 0, 0f, an
 * empty string or a default-constructed object) while Loaded is false. Outgoing text is encoded to
 * UTF-8 and passed as a reference to the first byte plus the byte count. Incoming text is read
 * into a fixed byte buffer owned by the managed side, then decoded and stripped of NUL padding.
 * The constructor starts with Loaded false, so the guarded accessors stay inert until Loaded
 * becomes true. Static readonly callback delegates and two static fields are shared by all
 * instances.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.SportIntf
{
    public partial class SportIntfManager
    {
        /// <summary>
        /// Function pointer type that takes only a device handle. MarshalAs I1 makes the bool
        /// return a single byte; without it the marshaler would read a 4-byte Win32 BOOL. Cdecl has
        /// the caller clean the stack, as C-style exports expect.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool ActiveDelegate(nuint handle);

        /// <summary>
        /// Shows the guard most queries here use: while Loaded is false the native delegate is
        /// never touched and false comes back, so a caller cannot tell "not loaded" apart from a
        /// real false from the device.
        /// </summary>
        public bool HasSerialNumber()
        {
            if (Loaded)
            {
                return _hasSerialNumberFunc(Handle);
            }

            return false;
        }
        /// <summary>
        /// Returns 0 while not loaded, which looks the same as a device that reports 0;
        /// HasSerialNumber is the separate query for whether a number exists.
        /// </summary>
        public int SerialNumber()
        {
            if (Loaded)
            {
                return _serialNumberFunc(Handle);
            }

            return 0;
        }
        public bool CanSelfLevel()
        {
            if (Loaded)
            {
                return _canSelfLevelFunc(Handle);
            }

            return false;
        }
        public bool CanSleep()
        {
            if (Loaded)
            {
                return _canSleepFunc(Handle);
            }

            return false;
        }
        public bool CanForceBatteryCharge()
        {
            if (Loaded)
            {
                return _canForceBatteryChargeFunc(Handle);
            }

            return false;
        }
        /// <summary>
        /// Forwards the flag only; no managed copy is kept, so ShouldPowerOffOnClose reads back
        /// whatever the native side holds. When not loaded the value is dropped without any error.
        /// </summary>
        public void SetShouldPowerOffOnClose(bool shouldPowerOffOnClose)
        {
            if (Loaded)
            {
                _setShouldPowerOffOnCloseFunc(Handle, shouldPowerOffOnClose);
            }
        }
        public bool ShouldPowerOffOnClose()
        {
            if (Loaded)
            {
                return _shouldPowerOffOnCloseFunc(Handle);
            }

            return false;
        }
        /// <summary>
        /// No managed copy is kept here either: TargetTilt asks the native side for its current
        /// value, so a value passed in while Loaded is false is lost and the getter then returns
        /// 0f.
        /// </summary>
        public void SetTargetTilt(float targetTilt)
        {
            if (Loaded)
            {
                _setTargetTiltFunc(Handle, targetTilt);
            }
        }
        public float TargetTilt()
        {
            if (Loaded)
            {
                return _targetTiltFunc(Handle);

            }

            return 0f;

        }
        public void ReLevel()
        {
            if (Loaded)
            {
                _relevelFunc(Handle);
            }
        }
        public bool DspInBootman()
        {
            if (Loaded)
            {
                return _dspInBootmanFunc(Handle);
            }

            return false;
        }
        /// <summary>
        /// Reads a string through a 255-byte array owned by the managed side: the native function
        /// gets a reference to element 0 and the capacity, and any bytes it does not write stay
        /// zero because new arrays are zero-filled. GetString decodes all 255 bytes and Trim('\0')
        /// removes the padding; for example, the 3 bytes of "1.0" followed by 252 zeros become
        /// "1.0". Trim also removes leading NULs. The decoder is built with throwOnInvalidBytes
        /// true, so bytes that are not valid UTF-8 raise DecoderFallbackException instead of being
        /// replaced.
        /// </summary>
        public void DspFirmwareVersion(out string dspFirmwareVersionString)
        {
            dspFirmwareVersionString = "";
            if (Loaded)
            {
                byte[] dspFirmwareVersionBytes = new byte[255];
                UTF8Encoding marshaler = new UTF8Encoding(true, true);
                _dspFirmwareVersionFunc(Handle, ref dspFirmwareVersionBytes[0], dspFirmwareVersionBytes.Length);
                dspFirmwareVersionString = marshaler.GetString(dspFirmwareVersionBytes).Trim('\0');
            }
        }
        /// <summary>
        /// Same fixed-buffer read and strict decode as DspFirmwareVersion; the out value stays
        /// empty when not loaded.
        /// </summary>
        public void DspBootmanVersion(out string dspBootmanVersionString)
        {
            dspBootmanVersionString = "";
            if (Loaded)
            {
                byte[] dspBootmanVersionBytes = new byte[255];
                UTF8Encoding marshaler = new UTF8Encoding(true, true);
                _dspBootmanVersionFunc(Handle, ref dspBootmanVersionBytes[0], dspBootmanVersionBytes.Length);
                dspBootmanVersionString = marshaler.GetString(dspBootmanVersionBytes).Trim('\0');
            }
        }
        /// <summary>
        /// This and the sensor model, application and app ID queries below return zero while not
        /// loaded, so a zero result can also mean the library is not loaded.
        /// </summary>
        public ulong DspHardwareID()
        {
            if (Loaded)
            {
                return _dspHardwareIDFunc(Handle);
            }

            return 0UL;
        }
        public byte DspSensorModel()
        {
            if (Loaded)
            {
                return _dspSensorModelFunc(Handle);
            }

            return 0;
        }
        public byte DspSensorApplication()
        {
            if (Loaded)
            {
                return _dspSensorApplicationFunc(Handle);
            }

            return 0;
        }
        public byte DspFirmwareApplication()
        {
            if (Loaded)
            {
                return _dspFirmwareApplicationFunc(Handle);
            }

            return 0;
        }
        public uint DspFullAppID()
        {
            if (Loaded)
            {
                return _dspFullAppIDFunc(Handle);
            }

            return 0U;
        }
        public bool DspDemoUnit()
        {
            if (Loaded)
            {
                return _dspDemoUnitFunc(Handle);
            }

            return false;
        }
        /// <summary>
        /// Tilt and Roll return the native float as is; the 0f returned while not loaded looks the
        /// same as a real reading of 0.
        /// </summary>
        public float Tilt()
        {
            if (Loaded)
            {
                return _tiltFunc(Handle);
            }

            return 0f;
        }
        public float Roll()
        {
            if (Loaded)
            {
                return _rollFunc(Handle);
            }

            return 0f;
        }
        public bool HasCameraParameters()
        {
            if (Loaded)
            {
                return _hasCameraParametersFunc(Handle);
            }

            return false;

        }
        /// <summary>
        /// A new instance is assigned before the Loaded check so the out parameter is assigned on
        /// every path. When loaded, that instance is passed by ref for the native function to fill;
        /// otherwise the caller gets the default-constructed value unchanged.
        /// </summary>
        public void CameraParameters(out CameraParameters camParams)
        {
            camParams = new CameraParameters();
            if (Loaded)
            {
                _cameraParametersFunc(Handle, ref camParams);

            }

        }
        public bool HasCameraModes()
        {
            if (Loaded)
            {
                return _hasCameraModesFunc(Handle);
            }

            return false;
        }
        /// <summary>
        /// Same fill-by-ref pattern as CameraParameters, with HasCameraModes as the matching
        /// availability query.
        /// </summary>
        public void CameraModes(out CameraModes camModes)
        {
            camModes = new CameraModes();
            if (Loaded)
            {
                _cameraModesFunc(Handle, ref camModes);
            }
        }
        /// <summary>
        /// SetTargetPowerSaveMode, SetSingleShotMode, SetTargetArmed, SetReprocess and
        /// SetShouldDownloadSampleFtp each forward a flag and keep no managed copy. Their getters
        /// return the native value, or false when not loaded.
        /// </summary>
        public void SetTargetPowerSaveMode(bool targetPowerSaveMode)
        {
            if (Loaded)
            {
                _setTargetPowerSaveModeFunc(Handle, targetPowerSaveMode);
            }
        }
        public bool TargetPowerSaveMode()
        {
            if (Loaded)
            {
                return _targetPowerSaveModeFunc(Handle);
            }

            return false;
        }
        public void SetSingleShotMode(bool singleShotMode)
        {
            if (Loaded)
            {
                _setSingleShotModeFunc(Handle, singleShotMode);
            }
        }
        public bool SingleShotMode()
        {
            if (Loaded)
            {
                return _singleShotModeFunc(Handle);
            }

            return false;
        }
        public void SetTargetArmed(bool targetArmed)
        {
            if (Loaded)
            {
                _setTargetArmedFunc(Handle, targetArmed);
            }
        }
        public bool TargetArmed()
        {
            if (Loaded)
            {
                return _targetArmedFunc(Handle);
            }

            return false;
        }
        public void SetReprocess(bool reprocess)
        {
            if (Loaded)
            {
                _setReprocessFunc(Handle, reprocess);
            }
        }
        public bool Reprocess()
        {
            if (Loaded)
            {
                return _reprocessFunc(Handle);
            }

            return false;
        }
        public void SetShouldDownloadSampleFtp(bool shouldDownloadSampleFtp)
        {
            if (Loaded)
            {
                _setShouldDownloadSampleFtpFunc(Handle, shouldDownloadSampleFtp);
            }
        }
        public bool ShouldDownloadSampleFtp()
        {
            if (Loaded)
            {
                return _shouldDownloadSampleFtpFunc(Handle);
            }

            return false;
        }

        /// <summary>
        /// Start and stop only forward the call; no managed state records whether discovery is
        /// running, so repeated or unmatched calls are passed straight to the native side.
        /// </summary>
        public void StartListenerDiscovery()
        {
            if (Loaded)
            {
                _startListenerDiscoveryFunc(Handle);
            }
        }
        public void StopListenerDiscovery()
        {
            if (Loaded)
            {
                _stopListenerDiscoveryFunc(Handle);
            }
        }
        /// <summary>
        /// Both strings go out as UTF-8 byte arrays with explicit byte counts and no terminating
        /// zero; for example, "café" is 4 characters but 5 bytes. The true flag only affects
        /// GetPreamble, and GetBytes never adds a BOM, so the arrays hold just the text. A null
        /// string makes GetBytes throw ArgumentNullException. An empty string gives an empty array,
        /// so ref ...[0] throws IndexOutOfRangeException before the native call.
        /// </summary>
        public void SetLicenseCompanyNameKey(string companyName, string keyString)
        {
            if (Loaded)
            {
                UTF8Encoding marshaler = new UTF8Encoding(true);
                byte[] companyNameBytes = marshaler.GetBytes(companyName);
                byte[] keyBytes = marshaler.GetBytes(keyString);
                _setLicenseCompanyNameKeyFunc(Handle, ref companyNameBytes[0], companyNameBytes.Length, ref keyBytes[0], keyBytes.Length);
            }
        }
        /// <summary>
        /// preIndex is passed through unchanged; this method does no range check.
        /// </summary>
        public void FakeTrigger(int preIndex)
        {
            if (Loaded)
            {
                _fakeTriggerFunc(Handle, preIndex);
            }
        }
        public void Disarm()
        {
            if (Loaded)
            {
                _disarmFunc(Handle);
            }
        }
        public bool HasStreamingCamera()
        {
            return _hasStreamingCameraFunc(Handle);
        }
        public bool HasUSBCamera()
        {
            return _hasUSBCameraFunc(Handle);
        }
        public bool SupportsImageProcessor()
        {
            return _supportsImageProcessorFunc(Handle);
        }
        public bool ImageProcessorRunning()
        {
            return _imageProcessorRunningFunc(Handle);
        }
        /// <summary>
        /// Start and stop only forward the call; ImageProcessorRunning asks the native side, since
        /// nothing here tracks whether the processor runs.
        /// </summary>
        public void StartImageProcessor()
        {
            if (Loaded)
            {
                _startImageProcessorFunc(Handle);
            }
        }
        public void StopImageProcessor()
        {
            if (Loaded)
            {
                _stopImageProcessorFunc(Handle);
            }
        }
        public bool SupportsSensorActivation()
        {
            return _supportsSensorActivationFunc(Handle);
        }
        public bool SensorActivationDataValid()
        {
            return _sensorActivationDataValidFunc(Handle);
        }
        public bool SensorActivationIsBlackListed()
        {
            return _sensorActivationIsBlackListedFunc(Handle);
        }
        /// <summary>
        /// Sent as UTF-8 with an explicit length, under the same null and empty-string rules as
        /// SetLicenseCompanyNameKey.
        /// </summary>
        public void WriteSensorActivation(string sensorActivationString)
        {
            if (Loaded)
            {
                UTF8Encoding marshaler = new UTF8Encoding(true);
                byte[] sensorActivationBytes = marshaler.GetBytes(sensorActivationString);
                _writeSensorActivationFunc(Handle, ref sensorActivationBytes[0], sensorActivationBytes.Length);
            }
        }
        /// <summary>
        /// Uses a 4096-byte buffer, larger than the 255 bytes used for version and path strings,
        /// and decodes and trims it in the same strict way.
        /// </summary>
        public void SensorActivationString(out string sensorActivationString)
        {
            sensorActivationString = "";
            byte[] sensorActivationBytes = new byte[4096];
            UTF8Encoding marshaler = new UTF8Encoding(true, true);
            _sensorActivationStringFunc(Handle, ref sensorActivationBytes[0], sensorActivationBytes.Length);
            sensorActivationString = marshaler.GetString(sensorActivationBytes).Trim('\0');
        }
        public bool StreamingCameraRunning()
        {
            return _streamingCameraRunningFunc(Handle);

        }
        public bool StreamingCameraSupportsDynamicBrightness()
        {
            return _streamingCameraSupportsDynamicBrightnessFunc(Handle);
        }
        /// <summary>
        /// The int is passed unchanged; StreamingCameraSupportsDynamicBrightness is the matching
        /// capability query.
        /// </summary>
        public void SetStreamingCameraDynamicBrightness(int dynamicBrightness)
        {
            _setStreamingCameraDynamicBrightnessFunc(Handle, dynamicBrightness);
        }
        public bool CameraSupportsFusionModes()
        {
            if (Loaded)
            {
                return _cameraSupportsFusionModesFunc(Handle);
            }

            return false;
        }
        /// <summary>
        /// Each out flag is set to false first because an out parameter must be assigned before it
        /// can be passed on by ref; the native function may then set any of them. When not loaded,
        /// every flag stays false and the method returns false, so a false result with no flag set
        /// can mean the library is not loaded.
        /// </summary>
        public bool SupportsFusionUpgrade(out bool notSupportedMustStillSync, out bool notSupportedAlreadySupported, out bool notSupportedSensorModel, out bool notSupportedSensorOsVersion, out bool notSupportedFirmwarePackageNotSet, out bool notSupportedFirmwareUpdateNotAvailable, out bool notSupportedFirmwareFilenameNotExist)
        {
            notSupportedMustStillSync = false;
            notSupportedAlreadySupported = false;
            notSupportedSensorModel = false;
            notSupportedSensorOsVersion = false;
            notSupportedFirmwarePackageNotSet = false;
            notSupportedFirmwareUpdateNotAvailable = false;
            notSupportedFirmwareFilenameNotExist = false;
            if (Loaded)
            {
                return _supportsFusionUpgradeFunc(Handle, ref notSupportedMustStillSync, ref notSupportedAlreadySupported, ref notSupportedSensorModel, ref notSupportedSensorOsVersion, ref notSupportedFirmwarePackageNotSet, ref notSupportedFirmwareUpdateNotAvailable, ref notSupportedFirmwareFilenameNotExist);
            }

            return false;
        }
        /// <summary>
        /// processorID goes straight through by ref, and the 512-byte buffer is decoded whatever
        /// the native call returns. On a false result both outputs therefore hold whatever the
        /// native side left there: zero and an empty string if it wrote nothing.
        /// </summary>
        public bool GetFusionUpgradeFilename(out byte processorID, out string filename)
        {
            processorID = 0;
            filename = "";
            if (Loaded)
            {
                byte[] filenameBytes = new byte[512];
                UTF8Encoding marshaler = new UTF8Encoding(true, true);
                bool returnBool = _getFusionUpgradeFilenameFunc(Handle, ref processorID, ref filenameBytes[0], filenameBytes.Length);
                filename = marshaler.GetString(filenameBytes).Trim('\0');
                return returnBool;
            }

            return false;
        }
        public bool FusionCameraRunning()
        {
            if (Loaded)
            {
                return _fusionCameraRunningFunc(Handle);
            }

            return false;
        }
        public bool HasCameraConfig()
        {
            if (Loaded)
            {
                return _hasCameraConfigFunc(Handle);
            }

            return false;
        }
        /// <summary>
        /// Fills a default instance by ref; SetCameraConfig sends an instance in the other
        /// direction without ref.
        /// </summary>
        public void CameraConfig(out CameraConfig camConfig)
        {
            camConfig = new CameraConfig();
            if (Loaded)
            {
                _getCameraConfigFunc(Handle, ref camConfig);
            }
        }
        public bool HasEth0NetworkConfig()
        {
            if (Loaded)
            {
                return _hasEth0NetworkConfigFunc(Handle);
            }

            return false;
        }
        /// <summary>
        /// Eth0 and Wlan0 use the same NetworkConfig type and the same pattern: assign a default
        /// instance first, then fill it by ref when loaded.
        /// </summary>
        public void Eth0NetworkConfig(out NetworkConfig networkConfig)
        {
            networkConfig = new NetworkConfig();
            if (Loaded)
            {
                _eth0NetworkConfigFunc(Handle, ref networkConfig);
            }
        }
        public bool HasWlan0NetworkConfig()
        {
            if (Loaded)
            {
                return _hasWlan0NetworkConfigFunc(Handle);
            }

            return false;
        }
        public void Wlan0NetworkConfig(out NetworkConfig networkConfig)
        {
            networkConfig = new NetworkConfig();
            if (Loaded)
            {
                _wlan0NetworkConfigFunc(Handle, ref networkConfig);
            }
        }
        public bool Wlan0Supports5GHz()
        {
            if (Loaded)
            {
                return _wlan0Supports5GHzFunc(Handle);
            }

            return false;
        }
        public bool Wlan0Support5GHzChannels()
        {
            if (Loaded)
            {
                return _wlan0Support5GHzChannelsFunc(Handle);
            }

            return false;
        }
        public bool Wlan0Support5GHzChannelsExtendedRange()
        {
            if (Loaded)
            {
                return _wlan0Support5GHzChannelsExtendedRangeFunc(Handle);
            }

            return false;
        }
        public bool Wlan0SupportsWifiScanning()
        {
            if (Loaded)
            {
                return _wlan0SupportsWifiScanningFunc(Handle);
            }

            return false;
        }
        /// <summary>
        /// Returns 0 while not loaded, so a loop from 0 to count-1 over the per-index queries below
        /// runs no iterations then. The per-index methods pass index unchanged with no range check
        /// here, return the native bool, and leave their out value at 0 or empty when not loaded.
        /// </summary>
        public int Wlan0WifiScanResultsCount()
        {
            if (Loaded)
            {
                return _wlan0WifiScanResultsCountFunc(Handle);
            }

            return 0;
        }
        /// <summary>
        /// The SSID is decoded from the whole 255-byte buffer even when the native call returns
        /// false.
        /// </summary>
        public bool Wlan0WifiScanResultsSsid(int index, out string ssid)
        {
            ssid = "";
            if (Loaded)
            {
                byte[] ssidBytes = new byte[255];
                UTF8Encoding marshaler = new UTF8Encoding(true, true);
                bool returnBool = _wlan0WifiScanResultsSsidFunc(Handle, index, ref ssidBytes[0], ssidBytes.Length);
                ssid = marshaler.GetString(ssidBytes).Trim('\0');
                return returnBool;
            }

            return false;
        }
        public bool Wlan0WifiScanResultsFrequency(int index, out int frequency)
        {
            frequency = 0;
            if (Loaded)
            {
                return _wlan0WifiScanResultsFrequencyFunc(Handle, index, ref frequency);
            }

            return false;
        }
        public bool Wlan0WifiScanResultsChannel(int index, out int channel)
        {
            channel = 0;
            if (Loaded)
            {
                return _wlan0WifiScanResultsChannelFunc(Handle, index, ref channel);
            }

            return false;
        }
        public bool Wlan0WifiScanResultsSignal(int index, out float signal)
        {
            signal = 0;
            if (Loaded)
            {
                return _wlan0WifiScanResultsSignalFunc(Handle, index, ref signal);
            }

            return false;
        }
        public void StartCamera()
        {
            if (Loaded)
            {
                _startCameraFunc(Handle);
            }
        }
        public void StopCamera()
        {
            if (Loaded)
            {
                _stopCameraFunc(Handle);
            }
        }
        public void SetCameraConfig(CameraConfig cameraConfig)
        {
            if (Loaded)
            {
                _setCameraConfigFunc(Handle, cameraConfig);
            }
        }
        /// <summary>
        /// The two Set...NetworkConfig calls only forward a config. ApplyNetworkConfigAndReset is a
        /// separate call, and nothing in this code links them or orders them.
        /// </summary>
        public void SetEth0NetworkConfig(NetworkConfig networkConfig)
        {
            if (Loaded)
            {
                _setEth0NetworkConfigFunc(Handle, networkConfig);
            }
        }
        public void SetWlan0NetworkConfig(NetworkConfig networkConfig)
        {
            if (Loaded)
            {
                _setWlan0NetworkConfigFunc(Handle, networkConfig);
            }
        }
        public void ApplyNetworkConfigAndReset()
        {
            if (Loaded)
            {
                _applyNetworkConfigAndResetFunc(Handle);
            }
        }
        /// <summary>
        /// The path goes out as UTF-8 with its byte count. PrcFileLocation reads it back through a
        /// 255-byte buffer, so a path longer than 255 bytes cannot be returned whole, and a
        /// multi-byte character cut at that limit would make the strict decoder throw.
        /// </summary>
        public void SetPrcFileLocation(string fileLocation)
        {
            if (Loaded)
            {
                UTF8Encoding marshaler = new UTF8Encoding(true);
                byte[] prcFileLocationBytes = marshaler.GetBytes(fileLocation);
                _setPrcFileLocationFunc(Handle, ref prcFileLocationBytes[0], prcFileLocationBytes.Length);
            }
        }
        public void PrcFileLocation(out string fileLocation)
        {
            fileLocation = "";
            if (Loaded)
            {
                byte[] prcFileLocationBytes = new byte[255];
                UTF8Encoding marshaler = new UTF8Encoding(true, true);
                _prcFileLocationFunc(Handle, ref prcFileLocationBytes[0], prcFileLocationBytes.Length);
                fileLocation = marshaler.GetString(prcFileLocationBytes).Trim('\0');
            }
        }
        /// <summary>
        /// Log file location follows the same write-with-length and 255-byte read-back pattern as
        /// the PRC file location.
        /// </summary>
        public void SetLogFileLocation(string fileLocation)
        {
            if (Loaded)
            {
                UTF8Encoding marshaler = new UTF8Encoding(true);
                byte[] logFileLocationBytes = marshaler.GetBytes(fileLocation);
                _setLogFileLocationFunc(Handle, ref logFileLocationBytes[0], logFileLocationBytes.Length);
            }
        }
        public void LogFileLocation(out string fileLocation)
        {
            fileLocation = "";
            if (Loaded)
            {
                byte[] logFileLocationBytes = new byte[255];
                UTF8Encoding marshaler = new UTF8Encoding(true, true);
                _logFileLocationFunc(Handle, ref logFileLocationBytes[0], logFileLocationBytes.Length);
                fileLocation = marshaler.GetString(logFileLocationBytes).Trim('\0');
            }
        }
        public void DownloadSample()
        {
            if (Loaded)
            {
                _downloadSampleFunc(Handle);
            }
        }
        /// <summary>
        /// Forwards the flag only; this code keeps no managed record of the abort state.
        /// </summary>
        public void SetAbortFlag(bool abortFlag)
        {
            if (Loaded)
            {
                _setAbortFlagFunc(Handle, abortFlag);
            }
        }

        /// <summary>
        /// Firmware location follows the same write-with-length and 255-byte read-back pattern as
        /// the PRC and log locations.
        /// </summary>
        public void SetFirmwareLocation(string fileLocation)
        {
            if (Loaded)
            {
                UTF8Encoding marshaler = new UTF8Encoding(true);
                byte[] firmwareLocationBytes = marshaler.GetBytes(fileLocation);
                _setFirmwareLocationFunc(Handle, ref firmwareLocationBytes[0], firmwareLocationBytes.Length);
            }
        }
        public void FirmwareLocation(out string fileLocation)
        {
            fileLocation = "";
            if (Loaded)
            {
                byte[] firmwareLocationBytes = new byte[255];
                UTF8Encoding marshaler = new UTF8Encoding(true, true);
                _firmwareLocationFunc(Handle, ref firmwareLocationBytes[0], firmwareLocationBytes.Length);
                fileLocation = marshaler.GetString(firmwareLocationBytes).Trim('\0');
            }
        }
        public void FirmwarePackageVersion(out string packageVersion)
        {
            packageVersion = "";
            if (Loaded)
            {
                byte[] firmwarePackageVersionBytes = new byte[255];
                UTF8Encoding marshaler = new UTF8Encoding(true, true);
                _firmwarePackageVersionFunc(Handle, ref firmwarePackageVersionBytes[0], firmwarePackageVersionBytes.Length);
                packageVersion = marshaler.GetString(firmwarePackageVersionBytes).Trim('\0');
            }
        }
        /// <summary>
        /// appName and appVersion are each sent as UTF-8 with byte counts, and useEvaluation passes
        /// through unchanged. Neither string may be null or empty, for the reasons given at
        /// SetLicenseCompanyNameKey.
        /// </summary>
        public void CheckForPackageUpdate(string appName, string appVersion, bool useEvaluation)
        {
            if (Loaded)
            {
                UTF8Encoding marshaler = new UTF8Encoding(true);
                byte[] appNameBytes = marshaler.GetBytes(appName);
                byte[] appVersionBytes = marshaler.GetBytes(appVersion);
                _checkForPackageUpdateFunc(Handle, ref appNameBytes[0], appNameBytes.Length, ref appVersionBytes[0], appVersionBytes.Length, useEvaluation);
            }
        }
        public void DownloadFirmwarePackage(string downloadUrl)
        {
            if (Loaded)
            {
                UTF8Encoding marshaler = new UTF8Encoding(true);
                byte[] downloadUrlBytes = marshaler.GetBytes(downloadUrl);
                _downloadFirmwarePackageFunc(Handle, ref downloadUrlBytes[0], downloadUrlBytes.Length);
            }
        }
        /// <summary>
        /// The processor ID is received into a local, and both 255-byte buffers are decoded only
        /// when the native call returns true. On false, all three outputs keep their initial 0, ""
        /// and "", so data written by a failing call never reaches the caller. The three outputs
        /// have the same types and order as WriteFirmware's inputs.
        /// </summary>
        public bool CheckFirmwareUpdateAvailable(out byte processorID, out string filenameA, out string filenameB)
        {
            processorID = 0;
            filenameA = "";
            filenameB = "";
            if (Loaded)
            {
                byte localProcessorID = 0;
                byte[] filenameABytes = new byte[255];
                byte[] filenameBBytes = new byte[255];
                UTF8Encoding marshaler = new UTF8Encoding(true, true);
                bool result = _checkFirmwareUpdateAvailabeFunc(Handle, ref localProcessorID, ref filenameABytes[0], filenameABytes.Length, ref filenameBBytes[0], filenameBBytes.Length);
                if (result == true)
                {
                    processorID = localProcessorID;
                    filenameA = marshaler.GetString(filenameABytes).Trim('\0');
                    filenameB = marshaler.GetString(filenameBBytes).Trim('\0');
                }
                return result;
            }

            return false;
        }
        public void WriteFirmware(byte processorID, string filenameA, string filenameB)
        {
            if (Loaded)
            {
                UTF8Encoding marshaler = new UTF8Encoding(true);
                byte[] filenameABytes = marshaler.GetBytes(filenameA);
                // An empty filenameB is replaced by a single space so the array has an element at
                // index 0. With an empty array, ref filenameBBytes[0] would throw
                // IndexOutOfRangeException, so the native side receives one space byte with length
                // 1 instead. filenameA gets no such substitution.
                byte[] filenameBBytes = marshaler.GetBytes(filenameB.Length > 0 ? filenameB : " ");
                _writeFirmwareFunc(Handle, processorID, ref filenameABytes[0], filenameABytes.Length, ref filenameBBytes[0], filenameBBytes.Length);
            }
        }
        /// <summary>
        /// Sent as UTF-8 with its byte count; a null or empty filename throws before the native
        /// call.
        /// </summary>
        public void UploadSampleFile(string filename)
        {
            if (Loaded)
            {
                UTF8Encoding marshaler = new UTF8Encoding(true);
                byte[] filenameBytes = marshaler.GetBytes(filename);
                _uploadSampleFileFunc(Handle, ref filenameBytes[0], filenameBytes.Length);
            }
        }
        /// <summary>
        /// No managed file list is kept. Clearing, adding and creating are forwarded separately, so
        /// any list the creation uses lives on the native side.
        /// </summary>
        public void ZipFunc_ClearFileList()
        {
            if (Loaded)
            {
                _zipFuncClearFileListFunc(Handle);
            }
        }
        public void ZipFunc_AddFile(string filename)
        {
            if (Loaded)
            {
                UTF8Encoding marshaler = new UTF8Encoding(true);
                byte[] filenameBytes = marshaler.GetBytes(filename);
                _zipFuncAddFileFunc(Handle, ref filenameBytes[0], filenameBytes.Length);
            }

        }
        public bool ZipFunc_CreateZipFile(string filename)
        {
            if (Loaded)
            {
                UTF8Encoding marshaler = new UTF8Encoding(true);
                byte[] filenameBytes = marshaler.GetBytes(filename);
                return _zipFuncCreateZipFileFunc(Handle, ref filenameBytes[0], filenameBytes.Length);
            }

            return false;
        }
        /// <summary>
        /// The password is encoded like the file name. An empty password throws
        /// IndexOutOfRangeException at passwordBytes[0] before the native call, so this method
        /// cannot pass an empty password through.
        /// </summary>
        public bool ZipFunc_CreateZipFileWithPassword(string filename, string password)
        {
            if (Loaded)
            {
                UTF8Encoding marshaler = new UTF8Encoding(true);
                byte[] filenameBytes = marshaler.GetBytes(filename);
                byte[] passwordBytes = marshaler.GetBytes(password);
                bool returnValue = _zipFuncCreateZipFileWithPasswordFunc(Handle, ref filenameBytes[0], filenameBytes.Length, ref passwordBytes[0], passwordBytes.Length);
                return returnValue;
            }

            return false;
        }
        /// <summary>
        /// Returns the native bool, or false when not loaded; both paths are sent as UTF-8 with
        /// their byte counts.
        /// </summary>
        public bool ZipFunc_ExtractZipFile(string filename, string extractionLocation)
        {
            if (Loaded)
            {
                UTF8Encoding marshaler = new UTF8Encoding(true);
                byte[] filenameBytes = marshaler.GetBytes(filename);
                byte[] extractionLocationBytes = marshaler.GetBytes(extractionLocation);
                return _zipFuncExtractZipFileFunc(Handle, ref filenameBytes[0], filenameBytes.Length, ref extractionLocationBytes[0], extractionLocationBytes.Length);
            }

            return false;
        }
        /// <summary>
        /// Same as ZipFunc_ExtractZipFile with a third UTF-8 string for the password, which also
        /// must not be empty.
        /// </summary>
        public bool ZipFunc_ExtractZipFileWithPassword(string filename, string extractionLocation, string password)
        {
            if (Loaded)
            {
                UTF8Encoding marshaler = new UTF8Encoding(true);
                byte[] filenameBytes = marshaler.GetBytes(filename);
                byte[] extractionLocationBytes = marshaler.GetBytes(extractionLocation);
                byte[] passwordBytes = marshaler.GetBytes(password);
                return _zipFuncExtractZipFileWithPasswordFunc(Handle, ref filenameBytes[0], filenameBytes.Length, ref extractionLocationBytes[0], extractionLocationBytes.Length, ref passwordBytes[0], passwordBytes.Length);
            }

            return false;
        }
        /// <summary>
        /// Leaves the instance inert: with Loaded false, every guarded accessor above returns its
        /// default. The dispatcher is stored as given, with no null check.
        /// </summary>
        public SportIntfManager(IDispatcher dispatcher)
        {
            Loaded = false;
            Disposing = false;
            Dispatcher = dispatcher;
            _bypassNetworkProxy = false;
        }
        ~SportIntfManager()
        {
        }
        /// <summary>
        /// Static readonly fields hold one delegate for each static handler for the life of the
        /// process. A delegate that has been turned into a native function pointer must stay
        /// reachable, or calls through that pointer fail once the delegate is garbage collected.
        /// Because the handlers are static, they are shared by all instances.
        /// </summary>
        private static readonly NativeRadarDeviceDiscoveryStartedDelegate FOnRadarDeviceDiscoveryStartedDelegate = OnRadarDeviceDiscoveryStarted;
        private static readonly NativeRadarDeviceDiscoveredDelegate FOnRadarDeviceDiscoveredDelegate = OnRadarDeviceDiscovered;
        private static readonly NativeRadarDeviceDiscoveryFinishedDelegate FOnRadarDeviceDiscoveryFinishedDelegate = OnRadarDeviceDiscoveryFinished;
        private static readonly NativeRadarOperatorStatusChangedDelegate FOnRadarOperatorStatusChangedDelegate = OnRadarOperatorStatusChanged;
        private static readonly NativeRadarNotifyResetConnectionDelegate FOnRadarNotifyResetConnectionDelegate = OnRadarNotifyResetConnection;
        private static readonly NativeRadarNotifyRearLegNotOpenDelegate FOnRadarNotifyRearLegNotOpenDelegate = OnRadarNotifyRearLegNotOpen;
        private static readonly NativeRadarNotifyHardwareInitializationFailDelegate FOnRadarNotifyHardwareInitializationFailDelegate = OnRadarNotifyHardwareInitializationFail;
        private static readonly NativeRadarNotifyFirmwareIsEvaluationVersionDelegate FOnRadarNotifyFirmwareIsEvaluationVersionDelegate = OnRadarNotifyFirmwareIsEvaluationVersion;
        private static readonly NativeRadarDidSynchronizeAvrDelegate FOnRadarDidSynchronizeAvrDelegate = OnRadarDidSynchronizeAVR;
        private static readonly NativeRadarDidSynchronizeDspDelegate FOnRadarDidSynchronizeDspDelegate = OnRadarDidSynchronizeDSP;
        private static readonly NativeRadarDidSynchronizePiDelegate FOnRadarDidSynchronizePiDelegate = OnRadarDidSynchronizePi;
        private static readonly NativeRadarStatusChangedDelegate FOnRadarStatusChangedDelegate = OnRadarStatusChanged;
        private static readonly NativeRadarTiltRollStatusChangedDelegate FOnRadarTiltRollStatusChangedDelegate = OnRadarTiltRollStatusChanged;
        private static readonly NativeRadarBatteryStatusChangedDelegate FOnRadarBatteryStatusChangedDelegate = OnRadarBatteryStatusChanged;
        private static readonly NativeRadarPeripheralStatusChangedDelegate FOnRadarPeripheralStatusChangedDelegate = OnRadarPeripheralStatusChanged;
        private static readonly NativeRadarNotSupportedDspFirmwareApplicationDelegate FOnRadarNotSupportedDspFirmwareApplicationDelegate = OnRadarNotSupportedDSPFirmwareApplication;
        private static readonly NativeRadarNotSupportedDspSensorModelDelegate FOnRadarNotSupportedDspSensorModelDelegate = OnRadarNotSupportedDSPSensorModel;
        private static readonly NativeRadarNotSupportedLicenseKeyDelegate FOnRadarNotSupportedLicenseKeyDelegate = OnRadarNotSupportedLicenseKey;
        private static readonly NativeRadarTextMessageDelegate FOnRadarTextMessageDelegate = OnRadarTextMessage;
        private static readonly NativeRadarBeginTrackingDelegate FOnRadarBeginTrackingDelegate = OnRadarBeginTracking;
        private static readonly NativeRadarCameraImagesAvailableDelegate FOnRadarCameraImagesAvailableDelegate = OnRadarCameraImagesAvailable;
        private static readonly NativeRadarPrcFileCreatedDelegate FOnRadarPrcFileCreatedDelegate = OnRadarPrcFileCreated;
        private static readonly NativeRadarLogFileCreatedDelegate FOnRadarLogFileCreatedDelegate = OnRadarLogFileCreated;
        private static readonly NativeRadarSampleFileDownloadAvailableDelegate FOnRadarSampleFileDownloadAvailableDelegate = OnRadarSampleFileDownloadAvailable;
        private static readonly NativeRadarSampleFileDownloadProgressDelegate FRadarSampleFileDownloadProgressDelegate = OnRadarSampleFileDownloadProgress;
        private static readonly NativeRadarSampleFileDownloadCompleteDelegate FOnRadarSampleFileDownloadCompleteDelegate = OnRadarSampleFileDownloadComplete;
        private static readonly NativeRadarSampleFileUploadProgressDelegate FRadarSampleFileUploadProgressDelegate = OnRadarSampleFileUploadProgress;
        private static readonly NativeRadarSampleFileUploadCompleteDelegate FOnRadarSampleFileUploadCompleteDelegate = OnRadarSampleFileUploadComplete;
        private static readonly NativeRadarWriteFirmwareProgressDelegate FOnRadarWriteFirmwareProgressDelegate = OnRadarWriteFirmwareProgress;
        private static readonly NativeRadarWriteFirmwareCompleteDelegate FOnRadarWriteFirmwareCompleteDelegate = OnRadarWriteFirmwareComplete;
        private static readonly NativeRadarFirmwarePackageUpdateAvailableDelegate FOnRadarFirmwarePackageUpdateAvailableDelegate = OnRadarFirmwarePackageUpdateAvailable;
        private static readonly NativeRadarFirmwarePackageDownloadProgressDelegate FOnRadarFirmwarePackageDownloadProgressDelegate = OnRadarFirmwarePackageDownloadProgress;
        private static readonly NativeRadarFirmwarePackageDownloadCompleteDelegate FOnRadarFirmwarePackageDownloadCompleteDelegate = OnRadarFirmwarePackageDownloadComplete;
        private static readonly NativeRadarFirmwareUpdateAvailableDelegate FOnRadarFirmwareUpdateAvailableDelegate = OnRadarFirmwareUpdateAvailable;
        private static readonly NativeRadarIsBlackListedDelegate FOnRadarIsBlackListedDelegate = OnRadarIsBlackListed;
        private static readonly NativeRadarSensorActivationWriteCompletedDelegate FOnRadarSensorActivationWriteCompletedDelegate = OnRadarSensorActivationWriteCompleted;
        /// <summary>
        /// Static, so shared by every instance and by derived classes; they start empty and zero.
        /// </summary>
        protected static string CrashHandlerLocation = "";
        protected static nuint CoreApplicationReference = UIntPtr.Zero;
    }
}
