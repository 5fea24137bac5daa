/*
 * Declares the delegate types that connect a sport manager to a native library, in three groups.
 * The StdCall callback types are invoked by native code with a pointer-sized context. The Cdecl
 * function types take a native handle and either register one of those callbacks or query and
 * configure the device. The public delegates mirror each callback, with the SportIntfManager
 * instance in place of the context. Events flow native to managed through the callback types,
 * whose byte buffers and native structs correspond to the strings and managed types of the public
 * delegates, while commands flow managed to native through the function types.
 */
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport;
using System;
using System.Runtime.InteropServices;

#pragma warning disable CS1591

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.SportIntf
{

    public partial class SportIntfManager
    {
        /// <summary>
        /// Callback types in this group use StdCall, while the function types further down use
        /// Cdecl, and each must match the convention the native side declares. On 32-bit x86 a
        /// mismatch unbalances the stack; on 64-bit Windows the runtime uses one convention and
        /// ignores the attribute. Here connectionType and index arrive as plain ints, and the
        /// public counterpart passes them on with the same types.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarDeviceDiscoveredDelegate(nuint context, int connectionType, int index);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarDeviceDiscoveryFinishedDelegate(nuint context, int connectionType);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarDeviceDiscoveryStartedDelegate(nuint context, int connectionType);
        /// <summary>
        /// The three synchronize callbacks carry nothing but the context, so they signal an event
        /// with no payload, and their public counterparts receive only the manager instance.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarDidSynchronizeAvrDelegate(nuint context);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarDidSynchronizeDspDelegate(nuint context);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarDidSynchronizePiDelegate(nuint context);
        /// <summary>
        /// The bool parameters on these callbacks have no MarshalAs, so they marshal as the default
        /// four-byte Win32 BOOL, unlike the one-byte I1 used on the Cdecl function types below; the
        /// native signature has to use the matching width.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarFirmwarePackageDownloadCompleteDelegate(nuint context, bool successful);
        /// <summary>
        /// Both counts are 64-bit here, whereas the firmware write progress callback uses 32-bit
        /// counts. A handler that turns them into a percentage, say 1048576 of 4194304 giving 25,
        /// has to guard against totalBytes being zero.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarFirmwarePackageDownloadProgressDelegate(nuint context, ulong bytesRead, ulong totalBytes);
        /// <summary>
        /// Each LPArray buffer is marshalled with a fixed length of 255 elements, so the managed
        /// array's Length is 255 whatever the content. Producing the two strings of the public
        /// delegate therefore depends on the paired size argument that follows each buffer, not on
        /// Length.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarFirmwarePackageUpdateAvailableDelegate(
            nuint context, bool successful, bool updateAvailable, [MarshalAs(UnmanagedType.LPArray, SizeConst = 255)] byte[] versionAvailable, int sizeOfVersionAvailable, [MarshalAs(UnmanagedType.LPArray, SizeConst = 255)] byte[] zipUrl, int sizeOfZipUrl);
        /// <summary>
        /// The two filename buffers are independent, each followed by its own size argument, and
        /// processorID is passed through as a raw byte in both this and the public delegate.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarFirmwareUpdateAvailableDelegate(
            nuint context, byte processorID, [MarshalAs(UnmanagedType.LPArray, SizeConst = 255)] byte[] filenameA, int sizeOfFilenameA, [MarshalAs(UnmanagedType.LPArray, SizeConst = 255)] byte[] filenameB, int sizeOfFilenameB);
        /// <summary>
        /// The context here is a signed nint rather than the nuint used by most callbacks. Both are
        /// pointer-sized, so the bits arrive unchanged, but comparing this context with a stored
        /// nuint handle needs a cast.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarIsBlackListedDelegate(nint context);
        /// <summary>
        /// Same buffer-plus-size pattern as the firmware callbacks, with the success flag arriving
        /// as a four-byte BOOL.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarLogFileCreatedDelegate(nuint context, bool successful, [MarshalAs(UnmanagedType.LPArray, SizeConst = 255)] byte[] fileName, int sizeOfFilename);
        /// <summary>
        /// The value arrives as a raw byte rather than an enum, and the public delegate passes that
        /// same byte on, so interpreting it is left to the handler.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarNotSupportedDspFirmwareApplicationDelegate(nuint context, byte dspFirmwareApplication);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarNotSupportedDspSensorModelDelegate(nuint context, byte dspSensorModel);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarNotSupportedLicenseKeyDelegate(nuint context);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarNotifyFirmwareIsEvaluationVersionDelegate(nuint context);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarNotifyHardwareInitializationFailDelegate(nuint context);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarNotifyRearLegNotOpenDelegate(nuint context);
        /// <summary>
        /// The count is passed through unchanged as an unsigned 32-bit value to the public
        /// delegate.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarNotifyResetConnectionDelegate(nuint context, uint count);
        /// <summary>
        /// OperatorStatus is used as-is by both this callback and its public counterpart, so its
        /// managed layout must match what native code passes by value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarOperatorStatusChangedDelegate(nuint context, OperatorStatus operatorStatus);
        /// <summary>
        /// PeripheralStatus, like OperatorStatus, appears unchanged in the public delegate, so the
        /// same layout rule applies.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarPeripheralStatusChangedDelegate(nuint context, PeripheralStatus peripheralStatus);
        /// <summary>
        /// Follows the same successful flag plus 255-byte buffer plus size shape as the log file
        /// callback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarPrcFileCreatedDelegate(nuint context, bool successful, [MarshalAs(UnmanagedType.LPArray, SizeConst = 255)] byte[] fileName, int sizeOfFilename);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarSampleFileDownloadAvailableDelegate(nuint context);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarSampleFileDownloadCompleteDelegate(
            nuint context, bool successful, [MarshalAs(UnmanagedType.LPArray, SizeConst = 255)] byte[] fileName, int sizeOfFilename);
        /// <summary>
        /// Progress is reported as four unsigned values, a channel with its total and a sample
        /// count with its total, passed unchanged to the public delegate; a handler dividing by
        /// numChannels or numSamples must allow for zero.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarSampleFileDownloadProgressDelegate(nuint context, uint channel, uint numChannels, uint samples, uint numSamples);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarSampleFileUploadCompleteDelegate(nuint context, bool successful);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarSampleFileUploadProgressDelegate(nuint context, uint channel, uint numChannels, uint samples, uint numSamples);
        /// <summary>
        /// Like the blacklist callback, this one declares its context as nint while the registering
        /// function takes its handle as nuint.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarSensorActivationWriteCompletedDelegate(nint context, bool successful);
        /// <summary>
        /// NativeStatus is the marshalled form; the public delegate exposes a separate Status type,
        /// so a conversion sits between receiving this callback and raising the public one.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarStatusChangedDelegate(nuint context, NativeStatus status);
        /// <summary>
        /// NativeTextMessage likewise has a distinct public counterpart, TextMessage, in the
        /// matching public delegate.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarTextMessageDelegate(nuint context, NativeTextMessage textMessage);
        /// <summary>
        /// TiltRollStatus is shared by this callback and the public delegate without conversion.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarTiltRollStatusChangedDelegate(nuint context, TiltRollStatus tiltRoll);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarWriteFirmwareCompleteDelegate(nuint context, bool successful);
        /// <summary>
        /// These counts are 32-bit, unlike the 64-bit counts of firmware package download progress.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void NativeRadarWriteFirmwareProgressDelegate(nuint context, uint bytesWritten, uint totalBytes);


        /// <summary>
        /// Takes no handle and returns a pointer-sized value from native code, using Cdecl like
        /// every function type from here down.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nuint NewCamParamsDelegate();

        /// <summary>
        /// Each SetOn function type takes the native handle and a callback delegate, which the
        /// marshaller converts to a function pointer. That pointer does not keep the delegate
        /// alive, so the caller must hold a reference to the delegate for as long as native code
        /// may call it. Otherwise garbage collection can free the thunk and the next callback
        /// faults.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarBatteryStatusChangedDelegate(nuint handle, NativeRadarBatteryStatusChangedDelegate radarBatteryStatusChangedDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarBeginTrackingDelegate(nuint handle, NativeRadarBeginTrackingDelegate radarBeginTrackingDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarCameraImagesAvailableDelegateDelegate(nuint handle, NativeRadarCameraImagesAvailableDelegate radarCameraImagesAvailableDelegate);
        /// <summary>
        /// The delegate argument type must be the exact callback type declared above, since its
        /// StdCall attribute decides how the generated function pointer receives its arguments.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarDeviceDiscoveredDelegateDelegate(nuint handle, NativeRadarDeviceDiscoveredDelegate radarDeviceDiscoveredDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarDeviceDiscoveryFinishedDelegateDelegate(nuint handle, NativeRadarDeviceDiscoveryFinishedDelegate radarDeviceDiscoveryFinishedDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarDeviceDiscoveryStartedDelegateDelegate(nuint handle, NativeRadarDeviceDiscoveryStartedDelegate radarDeviceDiscoveryStartedDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarDidSynchronizeAvrDelegateDelegate(nuint handle, NativeRadarDidSynchronizeAvrDelegate radarDidSynchronizeAvrDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarDidSynchronizeDspDelegateDelegate(nuint handle, NativeRadarDidSynchronizeDspDelegate radarDidSynchronizeDspDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarDidSynchronizePiDelegateDelegate(nuint handle, NativeRadarDidSynchronizePiDelegate radarDidSynchronizePiDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarFirmwarePackageDownloadCompleteDelegateDelegate(nuint handle, NativeRadarFirmwarePackageDownloadCompleteDelegate radarFirmwarePackageDownloadCompleteDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarFirmwarePackageDownloadProgressDelegateDelegate(nuint handle, NativeRadarFirmwarePackageDownloadProgressDelegate radarFirmwarePackageDownloadProgressDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarFirmwarePackageUpdateAvailableDelegateDelegate(nuint handle, NativeRadarFirmwarePackageUpdateAvailableDelegate radarFirmwarePackageUpdateAvailableDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarFirmwareUpdateAvailableDelegateDelegate(nuint handle, NativeRadarFirmwareUpdateAvailableDelegate radarFirmwareUpdateAvailableDelegate);
        /// <summary>
        /// The registered callback here declares an nint context, while this function's handle is
        /// nuint.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarIsBlackListedDelegateDelegate(nuint handle, NativeRadarIsBlackListedDelegate radarIsBlackListedDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarLogFileCreatedDelegateDelegate(nuint handle, NativeRadarLogFileCreatedDelegate radarLogFileCreatedDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarNotSupportedDspFirmwareApplicationDelegateDelegate(nuint handle, NativeRadarNotSupportedDspFirmwareApplicationDelegate radarNotSupportedDspFirmwareApplication);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarNotSupportedDspSensorModelDelegateDelegate(nuint handle, NativeRadarNotSupportedDspSensorModelDelegate radarNotSupportedDspSensorModel);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarNotSupportedLicenseKeyDelegateDelegate(nuint handle, NativeRadarNotSupportedLicenseKeyDelegate radarNotSupportedLicenseKey);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarNotifyFirmwareIsEvaluationVersionDelegateDelegate(nuint handle, NativeRadarNotifyFirmwareIsEvaluationVersionDelegate radarNotifyFirmwareIsEvaluationVersionDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarNotifyHardwareInitializationFailDelegateDelegate(nuint handle, NativeRadarNotifyHardwareInitializationFailDelegate radarNotifyHardwareInitializationFailDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarNotifyRearLegNotOpenDelegateDelegate(nuint handle, NativeRadarNotifyRearLegNotOpenDelegate radarNotifyRearLegNotOpenDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarNotifyResetConnectionDelegateDelegate(nuint handle, NativeRadarNotifyResetConnectionDelegate radarNotifyResetConnectionDelegate);
        /// <summary>
        /// Registers the OperatorStatus callback; the delegate passed must stay referenced after
        /// this call returns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarOperatorStatusChangedDelegateDelegate(nuint handle, NativeRadarOperatorStatusChangedDelegate radarOperatorStatusChangedDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarPeripheralStatusChangedDelegate(nuint handle, NativeRadarPeripheralStatusChangedDelegate radarPeripheralStatusChangedDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarPrcFileCreatedDelegateDelegate(nuint handle, NativeRadarPrcFileCreatedDelegate radarPrcFileCreatedDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarSampleFileDownloadAvailableDelegateDelegate(nuint handle, NativeRadarSampleFileDownloadAvailableDelegate radarSampleFileDownloadAvailableDelegate);
        /// <summary>
        /// Registration for the sample download completion callback, whose file name buffer is
        /// marshalled at a fixed 255 elements.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarSampleFileDownloadCompleteDelegateDelegate(
            nuint handle, NativeRadarSampleFileDownloadCompleteDelegate radarSampleFileDownloadCompleteDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarSampleFileDownloadProgressDelegateDelegate(nuint handle, NativeRadarSampleFileDownloadProgressDelegate radarSampleFileDownloadProgressDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarSampleFileUploadCompleteDelegateDelegate(nuint handle, NativeRadarSampleFileUploadCompleteDelegate radarSampleFileUploadCompleteDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarSampleFileUploadProgressDelegateDelegate(nuint handle, NativeRadarSampleFileUploadProgressDelegate radarSampleFileUploadProgressDelegate);
        /// <summary>
        /// Registers the activation completion callback whose context parameter is nint, paired
        /// with an nuint handle here.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarSensorActivationWriteCompletedDelegateDelegate(nuint handle, NativeRadarSensorActivationWriteCompletedDelegate radarSensorActivationWriteCompletedDelegate);
        /// <summary>
        /// The status callback registered here delivers NativeStatus, not the public Status type.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarStatusChangedDelegate(nuint handle, NativeRadarStatusChangedDelegate radarStatusChangedDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarTextMessageDelegate(nuint handle, NativeRadarTextMessageDelegate radarTextMessageDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarTiltRollStatusChangedDelegate(nuint handle, NativeRadarTiltRollStatusChangedDelegate radarTiltRollStatusDelegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarWriteFirmwareCompleteDelegateDelegate(nuint handle, NativeRadarWriteFirmwareCompleteDelegate radarWriteFirmwareCompleteDelegate);
        /// <summary>
        /// Last of the registration types; the same rule on keeping the delegate referenced applies
        /// to every SetOn function in this group.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetOnRadarWriteFirmwareProgressDelegateDelegate(nuint handle, NativeRadarWriteFirmwareProgressDelegate radarWriteFirmwareProgressDelegate);

        /// <summary>
        /// The ref byte parameter passes the address of a single byte, so the caller must pass the
        /// first element of a buffer holding at least size bytes. Passing an element further in
        /// would shift what native code reads.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void OpenSerialPortConnectionDelegate(nuint handle, ref byte deviceName, int size);
        /// <summary>
        /// Host bytes and their length are passed like the serial device name, and the port follows
        /// as an unsigned 32-bit value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void OpenTcpConnectionDelegate(nuint handle, ref byte deviceHost, int size, uint devicePort);
        /// <summary>
        /// The I1 return attribute makes the native result a one-byte boolean, where any nonzero
        /// byte reads as true.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool PowerSaveModeDelegate(nuint handle);
        /// <summary>
        /// The float return is blittable, so the native value is returned directly with no
        /// conversion.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate float RollDelegate(nuint handle);
        /// <summary>
        /// Returns the native int unchanged.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int SerialNumberDelegate(nuint handle);
        /// <summary>
        /// The flag is marshalled as a single byte because of I1, matching the boolean returns in
        /// this group rather than the four-byte BOOL of the callbacks.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetAbortFlagDelegate(nuint handle, [MarshalAs(UnmanagedType.I1)] bool abortFlag);
        /// <summary>
        /// Takes no handle, so unlike the other function types it is not tied to any one native
        /// instance.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetBypassNetworkProxyDelegate([MarshalAs(UnmanagedType.I1)] bool bypassProxy);
        /// <summary>
        /// CameraConfig is passed by value, so its managed field layout must match the native
        /// struct.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetCameraConfigDelegate(nuint handle, CameraConfig camConfig);
        /// <summary>
        /// NetworkConfig is passed by value as well, with the same layout requirement.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetEth0NetworkConfigDelegate(nuint handle, NetworkConfig networkConfig);
        /// <summary>
        /// Two separate buffers are passed, each as a reference to its first byte followed by its
        /// own length, so each length must describe its own buffer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetLicenseCompanyNameKeyDelegate(nuint handle, ref byte companyNameString, int companyNameSize, ref byte keyStringString, int keyStringSize);
        /// <summary>
        /// Same first-byte reference plus length pattern as the other location setters.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetFirmwareLocationDelegate(nuint handle, ref byte fileLocation, int size);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SetLogFileLocationDelegate(nuint handle, ref byte fileLocation, int size);
        /// <summary>
        /// Shares the location setter shape, though the name carries no Set prefix.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void PrcFileLocationDelegate(nuint handle, ref byte fileLocation, int size);
        /// <summary>
        /// Takes only the handle and returns nothing, so success or failure is not reported through
        /// this call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void RelevelDelegate(nuint handle);
        /// <summary>
        /// Returns a one-byte boolean through I1.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool ReprocessDelegate(nuint handle);
        /// <summary>
        /// A one-byte boolean result, read the same way as Reprocess.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool SensorActivationDataValidDelegate(nuint handle);
        /// <summary>
        /// This query returns a boolean, while the separate blacklist callback above signals
        /// through a registered delegate instead.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool SensorActivationIsBlackListedDelegate(nuint handle);
        /// <summary>
        /// Native code gets the address of the first byte and the size, so the buffer referenced
        /// must be at least size bytes long.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SensorActivationStringDelegate(nuint handle, ref byte sensorActivationString, int size);


        #region Events
        /// <summary>
        /// The public delegates replace the native context with the SportIntfManager instance that
        /// raises them, so handlers can tell which manager an event came from.
        /// </summary>
        public delegate void RadarBatteryStatusChangedDelegate(SportIntfManager sportIntfManager, BatteryStatus batteryStatus);
        public delegate void RadarBeginTrackingDelegate(SportIntfManager sportIntfManager, BeginTracking beginTracking);
        /// <summary>
        /// Each of the two file paths comes with its own availability flag, so a handler should
        /// check imagesAvailable or videoAvailable before using imagesPath or videoPath.
        /// </summary>
        public delegate void RadarCameraImagesAvailableDelegate(SportIntfManager sportIntfManager, bool successful, string guid, bool imagesAvailable, string imagesPath, bool videoAvailable, string videoPath);
        /// <summary>
        /// Same connectionType and index integers as the native callback, passed without
        /// translation.
        /// </summary>
        public delegate void RadarDeviceDiscoveredDelegate(SportIntfManager sportIntfManager, int connectionType, int index);
        public delegate void RadarDeviceDiscoveryFinishedDelegate(SportIntfManager sportIntfManager, int connectionType);
        public delegate void RadarDeviceDiscoveryStartedDelegate(SportIntfManager sportIntfManager, int connectionType);
        public delegate void RadarDidSynchronizeAvrDelegate(SportIntfManager sportIntfManager);
        public delegate void RadarDidSynchronizeDspDelegate(SportIntfManager sportIntfManager);
        public delegate void RadarDidSynchronizePiDelegate(SportIntfManager sportIntfManager);
        public delegate void RadarFirmwarePackageDownloadCompleteDelegate(SportIntfManager sportIntfManager, bool successful);
        /// <summary>
        /// Keeps the 64-bit counts of the native callback, so no narrowing happens between the two.
        /// </summary>
        public delegate void RadarFirmwarePackageDownloadProgressDelegate(SportIntfManager sportIntfManager, ulong bytesRead, ulong totalBytes);
        /// <summary>
        /// The two byte buffers and their sizes from the native callback become plain strings here.
        /// </summary>
        public delegate void RadarFirmwarePackageUpdateAvailableDelegate(
            SportIntfManager sportIntfManager, bool successful, bool updateAvailable, string versionAvailable, string zipUrl);
        /// <summary>
        /// Each filename buffer with its size becomes a single string, and processorID stays a
        /// byte.
        /// </summary>
        public delegate void RadarFirmwareUpdateAvailableDelegate(
            SportIntfManager sportIntfManager, byte processorID, string filenameA, string filenameB);
        public delegate void RadarIsBlackListedDelegate(SportIntfManager sportIntfManager);
        /// <summary>
        /// The buffer and its size collapse into one string argument beside the success flag.
        /// </summary>
        public delegate void RadarLogFileCreatedDelegate(SportIntfManager sportIntfManager, bool successful, string fileName);
        public delegate void RadarNotSupportedDspFirmwareApplicationDelegate(SportIntfManager sportIntfManager, byte dspFirmwareApplication);
        public delegate void RadarNotSupportedDspSensorModelDelegate(SportIntfManager sportIntfManager, byte dspSensorModel);
        public delegate void RadarNotSupportedLicenseKeyDelegate(SportIntfManager sportIntfManager);
        public delegate void RadarNotifyFirmwareIsEvaluationVersionDelegate(SportIntfManager sportIntfManager);
        public delegate void RadarNotifyHardwareInitializationFailDelegate(SportIntfManager sportIntfManager);
        public delegate void RadarNotifyRearLegNotOpenDelegate(SportIntfManager sportIntfManager);
        /// <summary>
        /// Receives the same unsigned count as the native reset connection callback.
        /// </summary>
        public delegate void RadarNotifyResetConnectionDelegate(SportIntfManager sportIntfManager, uint count);
        public delegate void RadarOperatorStatusChangedDelegate(SportIntfManager sportIntfManager, OperatorStatus operatorStatus);
        public delegate void RadarPeripheralStatusChangedDelegate(SportIntfManager sportIntfManager, PeripheralStatus peripheralStatus);
        public delegate void RadarPrcFileCreatedDelegate(SportIntfManager sportIntfManager, bool successful, string fileName);
        public delegate void RadarSampleFileDownloadAvailableDelegate(SportIntfManager sportIntfManager);
        public delegate void RadarSampleFileDownloadCompleteDelegate(SportIntfManager sportIntfManager, bool successful, string fileName);
        /// <summary>
        /// Mirrors the four unsigned progress values of the native callback one for one.
        /// </summary>
        public delegate void RadarSampleFileDownloadProgressDelegate(SportIntfManager sportIntfManager, uint channel, uint numChannels, uint samples, uint numSamples);
        public delegate void RadarSampleFileUploadCompleteDelegate(SportIntfManager sportIntfManager, bool successful);
        public delegate void RadarSampleFileUploadProgressDelegate(SportIntfManager sportIntfManager, uint channel, uint numChannels, uint samples, uint numSamples);
        public delegate void RadarSensorActivationWriteCompletedDelegate(SportIntfManager sportIntfManager, bool successful);
        /// <summary>
        /// Exposes Status, the public counterpart of the NativeStatus delivered by the native
        /// callback.
        /// </summary>
        public delegate void RadarStatusChangedDelegate(SportIntfManager sportIntfManager, Status status);
        /// <summary>
        /// Exposes TextMessage in place of the NativeTextMessage received from native code.
        /// </summary>
        public delegate void RadarTextMessageDelegate(SportIntfManager sportIntfManager, TextMessage textMessage);
        public delegate void RadarTiltRollStatusChangedDelegate(SportIntfManager sportIntfManager, TiltRollStatus tiltRoll);
        public delegate void RadarWriteFirmwareCompleteDelegate(SportIntfManager sportIntfManager, bool successful);
        /// <summary>
        /// Keeps the 32-bit byte counts of the native firmware write progress callback, so a zero
        /// totalBytes reaches handlers unchanged.
        /// </summary>
        public delegate void RadarWriteFirmwareProgressDelegate(SportIntfManager sportIntfManager, uint bytesWritten, uint totalBytes);
        #endregion
    }
}
