using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport;
using System.Runtime.InteropServices;

#pragma warning disable CS1591

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.SportIntf
{

    public partial class SportIntfManager
    {
        /// <summary>
        /// The three callbacks not declared with the others: battery status, begin tracking and
        /// camera images. Like those, they are StdCall and take the manager's GCHandle as context.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarBatteryStatusChangedDelegate(nuint context, BatteryStatus batteryStatus);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarBeginTrackingDelegate(nuint context, NativeBeginTracking beginTracking);
        /// <summary>
        /// The marshaler copies a fixed 255 bytes from each native array into a new managed array
        /// on every call, whatever the matching sizeOf argument says. Read each array no further
        /// than its size argument: with a sizeOfImagesPath of 40, bytes 40 to 254 are not part of
        /// the path. The bools here have no MarshalAs, so they use the default four-byte
        /// marshaling, unlike the one-byte bools of the Cdecl exports below.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarCameraImagesAvailableDelegate(
            nuint context, bool successful,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 255)] byte[] guid, int sizeOfGuid,
            bool imagesAvailable, [MarshalAs(UnmanagedType.LPArray, SizeConst = 255)] byte[] imagesPath, int sizeOfImagesPath,
            bool videoAvailable, [MarshalAs(UnmanagedType.LPArray, SizeConst = 255)] byte[] videoPath, int sizeOfVideoPath);

        /// <summary>
        /// The exports bound in LoadSportLibrary that are not declared in the other parts, in
        /// alphabetical order. All are Cdecl; a bool travels as one byte, and a text result is
        /// written into a caller buffer given by its first byte and its size.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void ApplyNetworkConfigAndResetDelegate(nuint handle);
        /// <summary>
        /// Without the I1 return attribute the marshaler would read a four-byte BOOL. A one-byte
        /// native bool could then come back true from whatever sits in the upper bytes. Every bool
        /// return and parameter below keeps the attribute for this reason.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool AvrConnectedDelegate(nuint handle);
        /// <summary>
        /// Pass the first element of a byte array and that array's length, for example ref
        /// buffer[0] with 64. The native side writes through that address for up to size bytes, so
        /// a size larger than the array lets it write past the end. The same rule holds for every
        /// ref byte and size pair below.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void AvrFirmwareVersionDelegate(nuint handle, ref byte avrFirmwareVersion, int size);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate byte AvrHardwareApplicationIDDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool AvrInBootmanDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool BatteryChargingDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool BatteryExternalPowerConnectedDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate uint BatteryPercentageLevelDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void CameraModesDelegate(nuint handle, ref CameraModes camModes);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void CameraParametersDelegate(nuint handle, ref CameraParameters camParams);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool CameraSupportsFusionModesDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool CanForceBatteryChargeDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool CanSelfLevelDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool CanSleepDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void CauseAccessViolationDelegate();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool CheckFirmwareUpdateAvailableDelegate(nuint handle, ref byte processorID, ref byte filenameA, int sizeOfFilenameA, ref byte filenameB, int sizeOfFilenameB);
        /// <summary>
        /// useEvaluation carries its own I1, so this parameter also travels as one byte.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void CheckForPackageUpdateDelegate(nuint handle, ref byte appName, int sizeOfAppName, ref byte appVersion, int sizeOfAppVersion, [MarshalAs(UnmanagedType.I1)] bool useEvaluation);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void CloseConnectionDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void CreateEth0DhcpClientNetworkConfigDelegate(ref NetworkConfig networkConfig);
        /// <summary>
        /// The address strings pass no size, unlike ssid and password in the Wlan0 variants, so the
        /// native side gets only their first byte's address. Each Create call fills networkConfig
        /// through ref rather than returning it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void CreateEth0StaticIpNetworkConfigDelegate(ref byte ipAddress, ref byte netmask, ref byte gateway, ref NetworkConfig networkConfig);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void CreateEth0StaticIpdhcpServerNetworkConfigDelegate(ref byte ipAddress, ref byte netmask, ref byte gateway, ref NetworkConfig networkConfig);
        /// <summary>
        /// The nuint from this call is the morphHandle that the MorphTrajectory calls take. Pass it
        /// to DestroyMorphTrajectory once when done, and do not use it afterwards.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nuint CreateMorphTrajectoryDelegate();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void CreateWlan0AccessPointClientDhcpClientNetworkConfigDelegate(ref byte ssid, int sizeOfSsid, ref byte password, int sizeOfPassword, ref NetworkConfig networkConfig);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void CreateWlan0AccessPointClientStaticIpNetworkConfigDelegate(ref byte ssid, int sizeOfSsid, ref byte password, int sizeOfPassword, ref byte ipAddress, ref byte netmask, ref byte gateway, ref NetworkConfig networkConfig);
        /// <summary>
        /// channel is a single byte, so a channel number must fit in 0 to 255.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void CreateWlan0AccessPointHost2_4GHzStaticIpdhcpServerNetworkConfigDelegate(ref byte ssid, int sizeOfSsid, ref byte password, int sizeOfPassword, byte channel, ref byte ipAddress, ref byte netmask, ref byte gateway, ref NetworkConfig networkConfig);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void CreateWlan0AccessPointHost5GHzStaticIpdhcpServerNetworkConfigDelegate(ref byte ssid, int sizeOfSsid, ref byte password, int sizeOfPassword, byte channel, ref byte ipAddress, ref byte netmask, ref byte gateway, ref NetworkConfig networkConfig);
        /// <summary>
        /// camParams is a native handle shared by the InitCamParams calls, GetCamParamsValues and
        /// GetSportProjectionPoints. Once it is passed here, it should not go to any of them again.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void DestroyCamParamsDelegate(nuint camParams);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void DestroyMorphTrajectoryDelegate(nuint morphHandle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void DisarmDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void DownloadFirmwarePackageDelegate(nuint handle, ref byte downloadUrl, int size);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void DownloadSampleDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool DspArmedDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool DspArmingDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void DspBootmanVersionDelegate(nuint handle, ref byte dspBootmanVersion, int size);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool DspConnectedDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool DspDemoUnitDelegate(nuint handle);
        /// <summary>
        /// The byte returned here is the key that DspFirmwareApplicationString takes. That call
        /// needs no handle and turns the byte into text.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate byte DspFirmwareApplicationDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void DspFirmwareApplicationStringDelegate(byte dspFirmwareApplication, ref byte dspFirmwareApplicationString, int size);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void DspFirmwareVersionDelegate(nuint handle, ref byte dspFirmwareVersion, int size);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate uint DspFullAppIDDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate ulong DspHardwareIDDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool DspInBootmanDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool DspPowerOffDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate byte DspSensorApplicationDelegate(nuint handle);
        /// <summary>
        /// The model byte returned here is what the DspSensorModel text lookups,
        /// DspSensorModelSupportsSensorActivation and the camera configuration calls take. None of
        /// those calls needs a device handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate byte DspSensorModelDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void DspSensorModelCrmPrefixDelegate(byte dspSensorModel, ref byte dspSensorModelCrmPrefix, int size);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void DspSensorModelStringDelegate(byte dspSensorModel, ref byte dspSensorModelString, int size);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool DspSensorModelSupportsSensorActivationDelegate(byte dspSensorModel);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void DspShortSensorModelStringDelegate(byte dspSensorModel, ref byte dspShortSensorModelString, int size);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int DspTemperatureDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool DspTrackingDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Eth0NetworkConfigDelegate(nuint handle, ref NetworkConfig networkConfig);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void FakeTriggerDelegate(nuint handle, int preIndex);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool FindCameraModeFromCameraConfigDelegate(CameraModes cameraModes, CameraConfig cameraConfig, ref CameraMode radarCamMode);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void FindSerialPortDevicesDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void FindTcpDevicesDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void FirmwareLocationDelegate(nuint handle, ref byte fileLocation, int size);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void FirmwarePackageVersionDelegate(nuint handle, ref byte packageVersion, int size);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool FusionCameraRunningDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool GetCalibrationCameraConfigurationDelegate(byte dspSensorModel, [In] CameraParameters cameraParameters, ref CameraConfig cameraConfig, ref int errorCode);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool GetCalibrationStillCameraConfigurationDelegate(byte dspSensorModel, [In] CameraParameters cameraParameters, ref CameraConfig cameraConfig, ref int errorCode);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void GetCamParamsValuesDelegate(nuint camParams, ref CameraParameters cameraParameters, ref CameraMode cameraMode);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void GetCameraConfigDelegate(nuint handle, ref CameraConfig camConfig);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nuint GetCoreApplicationReferenceDelegate();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void GetDefaultEth0DhcpClientNetworkConfigDelegate(ref NetworkConfig networkConfig);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void GetDefaultEth0StaticIpNetworkConfigDelegate(ref NetworkConfig networkConfig);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void GetDefaultEth0StaticIpdhcpServerNetworkConfigDelegate(ref NetworkConfig networkConfig);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void GetDefaultWlan0AccessPointClientDhcpClientNetworkConfigDelegate(byte sensorModel, int serialNumber, ref NetworkConfig networkConfig);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void GetDefaultWlan0AccessPointClientStaticIpNetworkConfigDelegate(byte sensorModel, int serialNumber, ref NetworkConfig networkConfig);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void GetDefaultWlan0AccessPointHost2_4GHzStaticIpdhcpServerNetworkConfigDelegate(byte sensorModel, int serialNumber, ref NetworkConfig networkConfig);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void GetDefaultWlan0AccessPointHost5GHzStaticIpdhcpServerNetworkConfigDelegate(byte sensorModel, int serialNumber, ref NetworkConfig networkConfig);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool GetFusionUpgradeFilenameDelegate(nuint handle, ref byte processorID, ref byte filename, int size);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int GetSerialPortDeviceCountDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool GetSerialPortDeviceNameDelegate(nuint handle, int index, ref byte deviceName, int size);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool GetSportProjectionPointsDelegate(nuint camParamsAntenna, nuint camParamsWorld, int pointCount, ref Vector2F radarBoresightPoints, ref Vector2F horizonPoints);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool GetStandardCameraConfigurationDelegate(byte dspSensorModel, int ringBufferPretimeMs, int ringBufferPosttimeMs, [In] CameraParameters cameraParameters, ref CameraConfig cameraConfig, ref int errorCode);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int GetTcpDeviceCountDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool GetTcpDeviceHostDelegate(nuint handle, int index, ref byte deviceHost, int size);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool GetTcpDeviceNameDelegate(nuint handle, int index, ref byte deviceName, int size);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool GetTcpDevicePortDelegate(nuint handle, int index, ref uint devicePort);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool HasCameraConfigDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool HasCameraModesDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool HasCameraParametersDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool HasEth0NetworkConfigDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool HasSerialNumberDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool HasStreamingCameraDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool HasUSBCameraDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool HasWlan0NetworkConfigDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool ImageProcessorRunningDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool InitCamParamsFromAntennaSensorPositionOrientationDelegate(nuint camParamsField, nuint camParamsAntenna, ref Vector3F sensorPosition, ref YawPitchRoll sensorOrientation);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool InitCamParamsFromCameraParametersWithCameraModeDelegate(nuint camParams, CameraParameters cameraParameters, CameraMode cameraMode);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool InitCamParamsFromCameraParametersWithoutCameraModeDelegate(nuint camParams, CameraParameters cameraParameters);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool InitCamParamsWithValuesDelegate(nuint camParams, Vector3F pos, YawPitchRoll ypr, double f, Vector2F p, int width, int height, [MarshalAs(UnmanagedType.LPArray)] float[] distCoeffs);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int IoStatusDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool LevelingDelegate(nuint handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void LogFileLocationDelegate(nuint handle, ref byte fileLocation, int size);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void MorphTrajectoryClearDelegate(nuint morphHandle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void MorphTrajectoryGetCurrentDelegate(nuint morphHandle, ref float polyX, ref float polyY, ref float polyZ, ref float flightTime, float currentTime);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void MorphTrajectorySetDelegate(nuint morphHandle, ref float polyX, ref float polyY, ref float polyZ, float flightTime, float currentTime);
    }
}
