/*
 * Declares the state of SportIntfManager: a long run of private static delegate fields, one static
 * flag, three protected per-instance fields, and a static helper that picks a library folder by
 * process bitness. Every delegate field starts as null and, being static, is shared by all
 * instances in the process, so assigning a slot once makes it visible to every manager and
 * clearing it affects them all. Per instance, the class keeps a native-sized Handle that starts at
 * 0, a Dispatcher that can be set only during construction, and a Disposing flag that starts
 * false. SubDirectory needs no instance and uses pointer width alone to choose between the x64 and
 * x86 folders.
 */
using System;
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.SportIntf
{
    public partial class SportIntfManager
    {
        /// <summary>
        /// Every delegate slot from here down to the sensor-activation callback setter is a static
        /// field initialised to null. Invoking a delegate field that is still null throws
        /// NullReferenceException, so each slot must be assigned before anything calls through it.
        /// Because the fields are static rather than per instance, a value stored while one manager
        /// is alive stays in place after that manager is disposed and is seen by any manager
        /// created later.
        /// </summary>
        private static CauseAccessViolationDelegate _causeAccessViolationFunc = null;
        private static GetCoreApplicationReferenceDelegate _getCoreApplicationReferenceFunc = null;
        private static SetBypassNetworkProxyDelegate _setBypassNetworkProxyFunc = null;
        private static GetCalibrationCameraConfigurationDelegate _getCalibrationCameraConfigurationFunc = null;
        private static GetCalibrationStillCameraConfigurationDelegate _getCalibrationStillCameraConfigurationFunc = null;
        private static GetStandardCameraConfigurationDelegate _getStandardCameraConfigurationFunc = null;
        /// <summary>
        /// Each slot has its own delegate type. C# does not convert between distinct delegate types
        /// even when their signatures match, so a delegate built for one slot's type cannot be
        /// stored in another slot without wrapping or re-creating it.
        /// </summary>
        private static DspFirmwareApplicationStringDelegate _dspFirmwareApplicationStringFunc = null;
        private static DspSensorModelStringDelegate _dspSensorModelStringFunc = null;
        private static DspSensorModelCrmPrefixDelegate _dspSensorModelCrmPrefixFunc = null;
        private static DspShortSensorModelStringDelegate _dspShortSensorModelStringFunc = null;
        private static DspSensorModelSupportsSensorActivationDelegate _dspSensorModelSupportsSensorActivationFunc = null;
        /// <summary>
        /// The Eth0 slots come in GetDefault and Create pairs, one pair for each configuration kind
        /// named in the type. Each member of a pair is a separate field with a separate type, so
        /// assigning one leaves its partner null.
        /// </summary>
        private static GetDefaultEth0StaticIpNetworkConfigDelegate _getDefaultEth0StaticIpNetworkConfigFunc = null;
        private static CreateEth0StaticIpNetworkConfigDelegate _createEth0StaticIpNetworkConfigFunc = null;
        private static GetDefaultEth0StaticIpdhcpServerNetworkConfigDelegate _getDefaultEth0StaticIpdhcpServerNetworkConfigFunc = null;
        private static CreateEth0StaticIpdhcpServerNetworkConfigDelegate _createEth0StaticIpdhcpServerNetworkConfigFunc = null;
        private static GetDefaultEth0DhcpClientNetworkConfigDelegate _getDefaultEth0DhcpClientNetworkConfigFunc = null;
        private static CreateEth0DhcpClientNetworkConfigDelegate _createEth0DhcpClientNetworkConfigFunc = null;
        /// <summary>
        /// The field names write the type names' 2_4GHz as 24GHz, and the 5GHz slots keep 5GHz in
        /// both. A text search for one spelling will not find the other.
        /// </summary>
        private static SupportedChannelsWlan0AccessPointHost2_4GHzDelegate _supportedChannelsWlan0AccessPointHost24GHzFunc = null;
        private static GetDefaultWlan0AccessPointHost2_4GHzStaticIpdhcpServerNetworkConfigDelegate _getDefaultWlan0AccessPointHost24GHzStaticIpdhcpServerNetworkConfigFunc = null;
        private static CreateWlan0AccessPointHost2_4GHzStaticIpdhcpServerNetworkConfigDelegate _createWlan0AccessPointHost24GHzStaticIpdhcpServerNetworkConfigFunc = null;
        private static SupportedChannelsWlan0AccessPointHost5GHzDelegate _supportedChannelsWlan0AccessPointHost5GHzFunc = null;
        private static GetDefaultWlan0AccessPointHost5GHzStaticIpdhcpServerNetworkConfigDelegate _getDefaultWlan0AccessPointHost5GHzStaticIpdhcpServerNetworkConfigFunc = null;
        private static CreateWlan0AccessPointHost5GHzStaticIpdhcpServerNetworkConfigDelegate _createWlan0AccessPointHost5GHzStaticIpdhcpServerNetworkConfigFunc = null;
        private static GetDefaultWlan0AccessPointClientStaticIpNetworkConfigDelegate _getDefaultWlan0AccessPointClientStaticIpNetworkConfigFunc = null;
        private static CreateWlan0AccessPointClientStaticIpNetworkConfigDelegate _createWlan0AccessPointClientStaticIpNetworkConfigFunc = null;
        private static GetDefaultWlan0AccessPointClientDhcpClientNetworkConfigDelegate _getDefaultWlan0AccessPointClientDhcpClientNetworkConfigFunc = null;
        private static CreateWlan0AccessPointClientDhcpClientNetworkConfigDelegate _createWlan0AccessPointClientDhcpClientNetworkConfigFunc = null;
        private static CreateMorphTrajectoryDelegate _createMorphTrajectoryFunc = null;
        private static DestroyMorphTrajectoryDelegate _destroyMorphTrajectoryFunc = null;
        private static MorphTrajectoryClearDelegate _morphTrajectoryClearFunc = null;
        private static MorphTrajectorySetDelegate _morphTrajectorySetFunc = null;
        private static MorphTrajectoryGetCurrentDelegate _morphTrajectoryGetCurrentFunc = null;
        /// <summary>
        /// The camera-parameter slots are independent fields in the same way as the rest. Assigning
        /// the creation slot does not fill the destruction slot or any of the init variants, and
        /// each init variant has its own delegate type.
        /// </summary>
        private static NewCamParamsDelegate _newCamParamsFunc = null;
        private static DestroyCamParamsDelegate _destroyCamParamsFunc = null;
        private static FindCameraModeFromCameraConfigDelegate _findCameraModeFromCameraConfigFunc = null;
        private static InitCamParamsFromCameraParametersWithCameraModeDelegate _initCamParamsFromCameraParametersWithCameraModeFunc = null;
        private static InitCamParamsFromCameraParametersWithoutCameraModeDelegate _initCamParamsFromCameraParametersWithoutCameraModeFunc = null;
        private static InitCamParamsFromAntennaSensorPositionOrientationDelegate _initCamParamsFromAntennaSensorPositionOrientationFunc = null;
        private static InitCamParamsWithValuesDelegate _initCamParamsWithValuesFunc = null;
        private static GetCamParamsValuesDelegate _getCamParamsValuesFunc = null;
        private static GetSportProjectionPointsDelegate _getSportProjectionPointsFunc = null;
        private static TestCallbacksDelegate _testCallbacksFunc = null;
        private static SportTypeDelegate _sportTypeFunc = null;
        /// <summary>
        /// The serial-port and TCP discovery slots below are separate fields. Having the Find slot
        /// set says nothing about whether the count, name, host, port or open slots are set.
        /// </summary>
        private static FindSerialPortDevicesDelegate _findSerialPortDevicesFunc = null;
        private static GetSerialPortDeviceCountDelegate _getSerialPortDeviceCountFunc = null;
        private static GetSerialPortDeviceNameDelegate _getSerialPortDeviceNameFunc = null;
        private static OpenSerialPortConnectionDelegate _openSerialPortConnectionFunc = null;
        private static FindTcpDevicesDelegate _findTcpDevicesFunc = null;
        private static GetTcpDeviceCountDelegate _getTcpDeviceCountFunc = null;
        private static GetTcpDeviceNameDelegate _getTcpDeviceNameFunc = null;
        private static GetTcpDeviceHostDelegate _getTcpDeviceHostFunc = null;
        private static GetTcpDevicePortDelegate _getTcpDevicePortFunc = null;
        private static OpenTcpConnectionDelegate _openTcpConnectionFunc = null;
        private static CloseConnectionDelegate _closeConnectionFunc = null;
        /// <summary>
        /// From here the slots are mostly single-value queries and Set/get pairs such as
        /// SetTargetTilt and TargetTilt. In each pair the setter and the getter are two distinct
        /// static fields, and each must be assigned on its own.
        /// </summary>
        private static ActiveDelegate _activeFunc = null;
        private static IoStatusDelegate _ioStatusFunc = null;
        private static AvrConnectedDelegate _avrConnectedFunc = null;
        private static DspPowerOffDelegate _dspPowerOffFunc = null;
        private static LevelingDelegate _levelingFunc = null;
        private static DspConnectedDelegate _dspConnectedFunc = null;
        private static DspArmingDelegate _dspArmingFunc = null;
        private static DspArmedDelegate _dspArmedFunc = null;
        private static DspTrackingDelegate _dspTrackingFunc = null;
        private static DspTemperatureDelegate _dspTemperatureFunc = null;
        private static PowerSaveModeDelegate _powerSaveModeFunc = null;
        private static BatteryExternalPowerConnectedDelegate _batteryExternalPowerConnectedFunc = null;
        private static BatteryChargingDelegate _batteryChargingFunc = null;
        private static BatteryPercentageLevelDelegate _batteryPercentageLevelFunc = null;
        private static AvrInBootmanDelegate _avrInBootmanFunc = null;
        private static AvrFirmwareVersionDelegate _avrFirmwareVersionFunc = null;
        private static AvrHardwareApplicationIDDelegate _avrHardwareApplicationIDFunc = null;
        private static HasSerialNumberDelegate _hasSerialNumberFunc = null;
        private static SerialNumberDelegate _serialNumberFunc = null;
        private static CanSelfLevelDelegate _canSelfLevelFunc = null;
        private static CanSleepDelegate _canSleepFunc = null;
        private static CanForceBatteryChargeDelegate _canForceBatteryChargeFunc = null;
        private static SetShouldPowerOffOnCloseDelegate _setShouldPowerOffOnCloseFunc = null;
        private static ShouldPowerOffOnCloseDelegate _shouldPowerOffOnCloseFunc = null;
        private static SetTargetTiltDelegate _setTargetTiltFunc = null;
        private static TargetTiltDelegate _targetTiltFunc = null;
        private static RelevelDelegate _relevelFunc = null;
        private static DspInBootmanDelegate _dspInBootmanFunc = null;
        private static DspFirmwareVersionDelegate _dspFirmwareVersionFunc = null;
        private static DspBootmanVersionDelegate _dspBootmanVersionFunc = null;
        private static DspHardwareIDDelegate _dspHardwareIDFunc = null;
        private static DspSensorModelDelegate _dspSensorModelFunc = null;
        private static DspSensorApplicationDelegate _dspSensorApplicationFunc = null;
        private static DspFirmwareApplicationDelegate _dspFirmwareApplicationFunc = null;
        private static DspFullAppIDDelegate _dspFullAppIDFunc = null;
        private static DspDemoUnitDelegate _dspDemoUnitFunc = null;
        private static TiltDelegate _tiltFunc = null;
        private static RollDelegate _rollFunc = null;
        /// <summary>
        /// Has and value slots such as HasCameraParameters and CameraParameters are stored as two
        /// unrelated fields. The declarations do not require either one to be called before the
        /// other.
        /// </summary>
        private static HasCameraParametersDelegate _hasCameraParametersFunc = null;
        private static CameraParametersDelegate _cameraParametersFunc = null;
        private static HasCameraModesDelegate _hasCameraModesFunc = null;
        private static CameraModesDelegate _cameraModesFunc = null;
        private static SetTargetPowerSaveModeDelegate _setTargetPowerSaveModeFunc = null;
        private static TargetPowerSaveModeDelegate _targetPowerSaveModeFunc = null;
        private static SetSingleShotModeDelegate _setSingleShotModeFunc = null;
        private static SingleShotModeDelegate _singleShotModeFunc = null;
        private static SetTargetArmedDelegate _setTargetArmedFunc = null;
        private static TargetArmedDelegate _targetArmedFunc = null;
        private static SetReprocessDelegate _setReprocessFunc = null;
        private static ReprocessDelegate _reprocessFunc = null;
        private static SetShouldDownloadSampleFtpDelegate _setShouldDownloadSampleFtpFunc = null;
        private static ShouldDownloadSampleFtpDelegate _shouldDownloadSampleFtpFunc = null;
        private static StartListenerDiscoveryDelegate _startListenerDiscoveryFunc = null;
        private static StopListenerDiscoveryDelegate _stopListenerDiscoveryFunc = null;
        private static SetLicenseCompanyNameKeyDelegate _setLicenseCompanyNameKeyFunc = null;
        private static FakeTriggerDelegate _fakeTriggerFunc = null;
        private static DisarmDelegate _disarmFunc = null;
        private static HasStreamingCameraDelegate _hasStreamingCameraFunc = null;
        private static HasUSBCameraDelegate _hasUSBCameraFunc = null;
        private static SupportsImageProcessorDelegate _supportsImageProcessorFunc = null;
        private static ImageProcessorRunningDelegate _imageProcessorRunningFunc = null;
        private static StartImageProcessorDelegate _startImageProcessorFunc = null;
        private static StopImageProcessorDelegate _stopImageProcessorFunc = null;
        private static SupportsSensorActivationDelegate _supportsSensorActivationFunc = null;
        private static SensorActivationDataValidDelegate _sensorActivationDataValidFunc = null;
        private static SensorActivationIsBlackListedDelegate _sensorActivationIsBlackListedFunc = null;
        private static WriteSensorActivationDelegate _writeSensorActivationFunc = null;
        private static SensorActivationStringDelegate _sensorActivationStringFunc = null;
        private static StreamingCameraRunningDelegate _streamingCameraRunningFunc = null;
        private static StreamingCameraSupportsDynamicBrightnessDelegate _streamingCameraSupportsDynamicBrightnessFunc = null;
        private static SetStreamingCameraDynamicBrightnessDelegate _setStreamingCameraDynamicBrightnessFunc = null;
        private static CameraSupportsFusionModesDelegate _cameraSupportsFusionModesFunc = null;
        private static SupportsFusionUpgradeDelegate _supportsFusionUpgradeFunc = null;
        private static GetFusionUpgradeFilenameDelegate _getFusionUpgradeFilenameFunc = null;
        private static FusionCameraRunningDelegate _fusionCameraRunningFunc = null;
        private static HasCameraConfigDelegate _hasCameraConfigFunc = null;
        private static GetCameraConfigDelegate _getCameraConfigFunc = null;
        private static HasEth0NetworkConfigDelegate _hasEth0NetworkConfigFunc = null;
        private static Eth0NetworkConfigDelegate _eth0NetworkConfigFunc = null;
        private static HasWlan0NetworkConfigDelegate _hasWlan0NetworkConfigFunc = null;
        private static Wlan0NetworkConfigDelegate _wlan0NetworkConfigFunc = null;
        private static Wlan0Supports5GHzDelegate _wlan0Supports5GHzFunc = null;
        private static Wlan0Support5GHzChannelsDelegate _wlan0Support5GHzChannelsFunc = null;
        private static Wlan0Support5GHzChannelsExtendedRangeDelegate _wlan0Support5GHzChannelsExtendedRangeFunc = null;
        private static Wlan0SupportsWifiScanningDelegate _wlan0SupportsWifiScanningFunc = null;
        private static Wlan0WifiScanResultsCountDelegate _wlan0WifiScanResultsCountFunc = null;
        private static Wlan0WifiScanResultsSsidDelegate _wlan0WifiScanResultsSsidFunc = null;
        private static Wlan0WifiScanResultsFrequencyDelegate _wlan0WifiScanResultsFrequencyFunc = null;
        private static Wlan0WifiScanResultsChannelDelegate _wlan0WifiScanResultsChannelFunc = null;
        private static Wlan0WifiScanResultsSignalDelegate _wlan0WifiScanResultsSignalFunc = null;
        /// <summary>
        /// The network-configuration setters and ApplyNetworkConfigAndReset are four separate
        /// slots. The declarations impose no calling order among them.
        /// </summary>
        private static StartCameraDelegate _startCameraFunc = null;
        private static StopCameraDelegate _stopCameraFunc = null;
        private static SetCameraConfigDelegate _setCameraConfigFunc = null;
        private static SetEth0NetworkConfigDelegate _setEth0NetworkConfigFunc = null;
        private static SetWlan0NetworkConfigDelegate _setWlan0NetworkConfigFunc = null;
        private static ApplyNetworkConfigAndResetDelegate _applyNetworkConfigAndResetFunc = null;
        private static SetPrcFileLocationDelegate _setPrcFileLocationFunc = null;
        private static PrcFileLocationDelegate _prcFileLocationFunc = null;
        private static SetLogFileLocationDelegate _setLogFileLocationFunc = null;
        private static LogFileLocationDelegate _logFileLocationFunc = null;
        private static DownloadSampleDelegate _downloadSampleFunc = null;
        private static SetAbortFlagDelegate _setAbortFlagFunc = null;
        private static SetFirmwareLocationDelegate _setFirmwareLocationFunc = null;
        private static FirmwareLocationDelegate _firmwareLocationFunc = null;
        private static FirmwarePackageVersionDelegate _firmwarePackageVersionFunc = null;
        private static CheckForPackageUpdateDelegate _checkForPackageUpdateFunc = null;
        private static DownloadFirmwarePackageDelegate _downloadFirmwarePackageFunc = null;
        private static CheckFirmwareUpdateAvailableDelegate _checkFirmwareUpdateAvailabeFunc = null;
        private static WriteFirmwareDelegate _writeFirmwareFunc = null;
        private static UploadSampleFileDelegate _uploadSampleFileFunc = null;
        /// <summary>
        /// The field names drop the underscore that the ZipFunc_ type names carry:
        /// ZipFunc_AddFileDelegate is held in _zipFuncAddFileFunc. The password and non-password
        /// variants are separate fields.
        /// </summary>
        private static ZipFunc_ClearFileListDelegate _zipFuncClearFileListFunc = null;
        private static ZipFunc_AddFileDelegate _zipFuncAddFileFunc = null;
        private static ZipFunc_CreateZipFileDelegate _zipFuncCreateZipFileFunc = null;
        private static ZipFunc_CreateZipFileWithPasswordDelegate _zipFuncCreateZipFileWithPasswordFunc = null;
        private static ZipFunc_ExtractZipFileDelegate _zipFuncExtractZipFileFunc = null;
        private static ZipFunc_ExtractZipFileWithPasswordDelegate _zipFuncExtractZipFileWithPasswordFunc = null;
        /// <summary>
        /// The slots from here to the end of the list hold setters whose type names begin with
        /// SetOnRadar. Most end in DelegateDelegate, but the six from status-changed through
        /// begin-tracking end in a single Delegate, and their field names drop the extra word as
        /// well.
        /// </summary>
        private static SetOnRadarDeviceDiscoveryStartedDelegateDelegate _setOnRadarDeviceDiscoveryStartedDelegateFunc = null;
        private static SetOnRadarDeviceDiscoveredDelegateDelegate _setOnRadarDeviceDiscoveredDelegateFunc = null;
        private static SetOnRadarDeviceDiscoveryFinishedDelegateDelegate _setOnRadarDeviceDiscoveryFinishedDelegateFunc = null;
        private static SetOnRadarOperatorStatusChangedDelegateDelegate _setOnRadarOperatorStatusChangedDelegateFunc = null;
        private static SetOnRadarNotifyResetConnectionDelegateDelegate _setOnRadarNotifyResetConnectionDelegateFunc = null;
        private static SetOnRadarNotifyRearLegNotOpenDelegateDelegate _setOnRadarNotifyRearLegNotOpenDelegateFunc = null;
        private static SetOnRadarNotifyHardwareInitializationFailDelegateDelegate _setOnRadarNotifyHardwareInitializationFailDelegateFunc = null;
        private static SetOnRadarNotifyFirmwareIsEvaluationVersionDelegateDelegate _setOnRadarNotifyFirmwareIsEvaluationVersionDelegateFunc = null;
        private static SetOnRadarDidSynchronizeAvrDelegateDelegate _setOnRadarDidSynchronizeAvrDelegateFunc = null;
        private static SetOnRadarDidSynchronizeDspDelegateDelegate _setOnRadarDidSynchronizeDspDelegateFunc = null;
        private static SetOnRadarDidSynchronizePiDelegateDelegate _setOnRadarDidSynchronizePiDelegateFunc = null;
        private static SetOnRadarNotSupportedDspFirmwareApplicationDelegateDelegate _setOnRadarNotSupportedDspFirmwareApplicationDelegateFunc = null;
        private static SetOnRadarNotSupportedDspSensorModelDelegateDelegate _setOnRadarNotSupportedDspSensorModelDelegateFunc = null;
        private static SetOnRadarNotSupportedLicenseKeyDelegateDelegate _setOnRadarNotSupportedLicenseKeyDelegateFunc = null;
        private static SetOnRadarStatusChangedDelegate _setOnRadarStatusChangedFunc = null;
        private static SetOnRadarTiltRollStatusChangedDelegate _setOnRadarTiltRollStatusChangedFunc = null;
        private static SetOnRadarBatteryStatusChangedDelegate _setOnRadarBatteryStatusChangedFunc = null;
        private static SetOnRadarPeripheralStatusChangedDelegate _setOnRadarPeripheralStatusChangedFunc = null;
        private static SetOnRadarTextMessageDelegate _setOnRadarTextMessageFunc = null;
        private static SetOnRadarBeginTrackingDelegate _setOnRadarBeginTrackingFunc = null;
        private static SetOnRadarCameraImagesAvailableDelegateDelegate _setOnRadarCameraImagesAvailableDelegateFunc = null;
        private static SetOnRadarPrcFileCreatedDelegateDelegate _setOnRadarPrcFileCreatedDelegateFunc = null;
        private static SetOnRadarLogFileCreatedDelegateDelegate _setOnRadarLogFileCreatedDelegateFunc = null;
        private static SetOnRadarSampleFileDownloadAvailableDelegateDelegate _setOnRadarSampleFileDownloadAvailableDelegateFunc = null;
        private static SetOnRadarSampleFileDownloadProgressDelegateDelegate _setOnRadarSampleFileDownloadProgressDelegateFunc = null;
        private static SetOnRadarSampleFileDownloadCompleteDelegateDelegate _setOnRadarSampleFileDownloadCompleteDelegateFunc = null;
        private static SetOnRadarSampleFileUploadProgressDelegateDelegate _setOnRadarSampleFileUploadProgressDelegateFunc = null;
        private static SetOnRadarSampleFileUploadCompleteDelegateDelegate _setOnRadarSampleFileUploadCompleteDelegateFunc = null;
        private static SetOnRadarWriteFirmwareProgressDelegateDelegate _setOnRadarWriteFirmwareProgressDelegateFunc = null;
        private static SetOnRadarWriteFirmwareCompleteDelegateDelegate _setOnRadarWriteFirmwareCompleteDelegateFunc = null;
        private static SetOnRadarFirmwarePackageUpdateAvailableDelegateDelegate _setOnRadarFirmwarePackageUpdateAvailableDelegateFunc = null;
        private static SetOnRadarFirmwarePackageDownloadProgressDelegateDelegate _setOnRadarFirmwarePackageDownloadProgressDelegateFunc = null;
        private static SetOnRadarFirmwarePackageDownloadCompleteDelegateDelegate _setOnRadarFirmwarePackageDownloadCompleteDelegateFunc = null;
        private static SetOnRadarFirmwareUpdateAvailableDelegateDelegate _setOnRadarFirmwareUpdateAvailableDelegateFunc = null;
        private static SetOnRadarIsBlackListedDelegateDelegate _setOnRadarIsBlackListedDelegateFunc = null;
        private static SetOnRadarSensorActivationWriteCompletedDelegateDelegate _setOnRadarSensorActivationWriteCompletedDelegateFunc = null;
        /// <summary>
        /// This is a single process-wide value because it is static, not one per manager. It starts
        /// false, and changing it from any instance changes it for all of them.
        /// </summary>
        private static bool _bypassNetworkProxy = false;

        /// <summary>
        /// nuint is the native-sized unsigned integer, 4 bytes in a 32-bit process and 8 in a
        /// 64-bit one, so its width always matches the IntPtr.Size that SubDirectory tests. The
        /// field starts at 0 and is protected and writable, so this class and derived classes can
        /// replace it directly.
        /// </summary>
        protected nuint Handle = 0;
        /// <summary>
        /// A readonly field can be assigned only in a field initializer or a constructor of this
        /// class. It has no initializer, so it stays null unless a constructor assigns it. Derived
        /// classes can read it but cannot reassign it.
        /// </summary>
        protected readonly IDispatcher Dispatcher;
        /// <summary>
        /// This flag starts false for every new instance. It is a plain protected field, so this
        /// class and derived classes can set or clear it at any point; nothing in its declaration
        /// limits it to a single change.
        /// </summary>
        protected bool Disposing = false;

        /// <summary>
        /// Returns a relative folder path that uses forward slashes and has no trailing separator.
        /// Callers that append a file name must supply the separator themselves, for example with
        /// Path.Combine. The method reads no static or instance state, so it can be called before
        /// any slot is assigned or any manager exists.
        /// </summary>
        public static string SubDirectory()
        {
            // IntPtr.Size reflects the running process, not the operating system. A 64-bit process
            // sees 8 and gets "libs/x64". A 32-bit process sees 4 and gets "libs/x86", even on a
            // 64-bit OS. Any size other than 8 falls to the x86 branch, and only pointer width
            // decides, not CPU family.
            return IntPtr.Size == 8 ? "libs/x64" : "libs/x86";
        }
    }
}
