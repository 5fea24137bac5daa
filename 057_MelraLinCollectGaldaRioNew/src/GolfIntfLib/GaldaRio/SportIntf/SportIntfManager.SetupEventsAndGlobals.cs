/*
 * Connects a managed manager to a native device library held in function fields. SetupBase
 * registers one callback with the native side for each device notification, all bound to this
 * instance's Handle. A native callback such as OnRadarSensorActivationWriteCompleted finds its
 * manager again from a GCHandle context and raises the matching .NET event through Dispatcher.
 * Static helpers build camera, network, trajectory and camera-parameter data by passing
 * default-initialised structs or caller arrays by reference to native calls. Instance queries
 * check the shared static Loaded flag first and return fixed fallbacks when it is false. Text
 * crosses the boundary as UTF-8 bytes: outgoing text is sent with an explicit length, and incoming
 * text is read from a zeroed 255-byte buffer with its NUL padding stripped.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.SportIntf;

/// <summary>
/// Manager class for communicating with SportORBIT device.
/// Uses a function call model to set delegate callback functions and to call specific functions.
/// </summary>
public partial class SportIntfManager
{
        #region Setup

        /// <summary>
        /// Static, so one value is shared by every manager, and only this class can set it.
        /// Instance queries test it before calling any native function field and return a fallback
        /// when it is false. SetBypassNetworkProxy uses it to decide whether to forward the setting
        /// or only store it. The static configuration helpers further down do not consult it.
        /// </summary>
        protected static bool Loaded { get; private set;}

        
        /// <summary>
        /// Static entry point for the sensor-activation write result. The context argument carries
        /// a GCHandle in IntPtr form that identifies the manager the notification belongs to.
        /// Because of this, one static method can serve every instance without holding a reference
        /// to any of them.
        /// </summary>
        private static unsafe void OnRadarSensorActivationWriteCompleted(IntPtr context, bool successful)
        {
            // Builds an IntPtr from the raw pointer value and turns it back into the GCHandle.
            // GCHandle.FromIntPtr throws InvalidOperationException when given a zero value, so a
            // zero context fails here before any manager is reached.
            var sportIntfHandle = GCHandle.FromIntPtr(new IntPtr(context.ToPointer()));

            // The as cast yields null when the target is not a SportIntfManager. In that case the
            // null-conditional call below does nothing, and the notification is dropped without an
            // error.
            var sportIntfManager = sportIntfHandle.Target as SportIntfManager;
            // A manager that is already disposing ignores the notification, so no event is raised
            // into a manager that is being torn down. The property pattern also evaluates to false
            // for null, which the null-conditional call below then handles.
            if (sportIntfManager is { Disposing: true })
            {
                return;
            }
            // Only the success flag travels on from here; the context is not needed once the
            // manager has been found.
            sportIntfManager?.RadarSensorActivationWriteCompleted(successful);
        }

        
        /// <summary>
        /// Raises OnRadarSensorActivationWriteCompletedEvent through Dispatcher. This manager is
        /// passed as the first argument and the success flag as the second.
        /// </summary>
        protected void RadarSensorActivationWriteCompleted(bool successful)
        {
            // Both must be present: with no Dispatcher or no subscribers, the result is dropped
            // silently and nothing is queued for later delivery.
            if (Dispatcher != null && OnRadarSensorActivationWriteCompletedEvent != null)
            {
                // Invoke receives the event delegate itself plus an argument array. The array must
                // therefore match the delegate's parameters in count, order and type. A mismatch
                // is not caught by the compiler and only shows up when the event is raised.
                Dispatcher.Invoke(OnRadarSensorActivationWriteCompletedEvent, new object[] { this, successful });
            }
        }

        
        /// <summary>
        /// Generic setup function. Is called by specific device type setup functions.
        /// </summary>
        protected void SetupBase()
        {
            // Every registration passes the same Handle, so all callbacks are tied to this one
            // native instance. The device-discovery callbacks come first: discovery started, each
            // device found, and discovery finished.
            _setOnRadarDeviceDiscoveryStartedDelegateFunc(Handle, FOnRadarDeviceDiscoveryStartedDelegate);
            _setOnRadarDeviceDiscoveredDelegateFunc(Handle, FOnRadarDeviceDiscoveredDelegate);
            _setOnRadarDeviceDiscoveryFinishedDelegateFunc(Handle, FOnRadarDeviceDiscoveryFinishedDelegate);
            // Operator status changes are reported through their own callback, separate from the
            // general radar status further down.
            _setOnRadarOperatorStatusChangedDelegateFunc(Handle, FOnRadarOperatorStatusChangedDelegate);
            // Connection-reset, rear-leg, hardware-initialisation-failure and evaluation-firmware
            // notifications each get a separate callback, so consumers can react to each condition
            // independently.
            _setOnRadarNotifyResetConnectionDelegateFunc(Handle, FOnRadarNotifyResetConnectionDelegate);
            _setOnRadarNotifyRearLegNotOpenDelegateFunc(Handle, FOnRadarNotifyRearLegNotOpenDelegate);
            _setOnRadarNotifyHardwareInitializationFailDelegateFunc(Handle,
                        FOnRadarNotifyHardwareInitializationFailDelegate);
            _setOnRadarNotifyFirmwareIsEvaluationVersionDelegateFunc(Handle,
                        FOnRadarNotifyFirmwareIsEvaluationVersionDelegate);

            // Synchronisation callbacks for the units named Avr, Dsp and Pi, followed by the three
            // "not supported" callbacks for DSP firmware application, sensor model and license
            // key.
            _setOnRadarDidSynchronizeAvrDelegateFunc(Handle, FOnRadarDidSynchronizeAvrDelegate);
            _setOnRadarDidSynchronizeDspDelegateFunc(Handle, FOnRadarDidSynchronizeDspDelegate);
            _setOnRadarDidSynchronizePiDelegateFunc(Handle, FOnRadarDidSynchronizePiDelegate);
            _setOnRadarNotSupportedDspFirmwareApplicationDelegateFunc(Handle,
                        FOnRadarNotSupportedDspFirmwareApplicationDelegate);
            _setOnRadarNotSupportedDspSensorModelDelegateFunc(Handle, FOnRadarNotSupportedDspSensorModelDelegate);
            _setOnRadarNotSupportedLicenseKeyDelegateFunc(Handle, FOnRadarNotSupportedLicenseKeyDelegate);
            // These four setters have names ending in Func without Delegate, but they follow the
            // same pattern: native setter, Handle, managed callback field. They cover the overall,
            // tilt/roll, battery and peripheral status.
            _setOnRadarStatusChangedFunc(Handle, FOnRadarStatusChangedDelegate);
            _setOnRadarTiltRollStatusChangedFunc(Handle, FOnRadarTiltRollStatusChangedDelegate);
            _setOnRadarBatteryStatusChangedFunc(Handle, FOnRadarBatteryStatusChangedDelegate);
            _setOnRadarPeripheralStatusChangedFunc(Handle, FOnRadarPeripheralStatusChangedDelegate);
            // Free-text messages and the start of tracking are reported through these two
            // callbacks.
            _setOnRadarTextMessageFunc(Handle, FOnRadarTextMessageDelegate);
            _setOnRadarBeginTrackingFunc(Handle, FOnRadarBeginTrackingDelegate);

            // Camera image, PRC file and log file notifications, followed by sample file download
            // and upload notifications.
            _setOnRadarCameraImagesAvailableDelegateFunc(Handle, FOnRadarCameraImagesAvailableDelegate);
            _setOnRadarPrcFileCreatedDelegateFunc(Handle, FOnRadarPrcFileCreatedDelegate);
            _setOnRadarLogFileCreatedDelegateFunc(Handle, FOnRadarLogFileCreatedDelegate);
            _setOnRadarSampleFileDownloadAvailableDelegateFunc(Handle, FOnRadarSampleFileDownloadAvailableDelegate);
            // The progress callback fields here are named FRadar… without On, while the completion
            // fields are named FOnRadar…. Swapping them would route progress reports to completion
            // handlers.
            _setOnRadarSampleFileDownloadProgressDelegateFunc(Handle, FRadarSampleFileDownloadProgressDelegate);
            _setOnRadarSampleFileDownloadCompleteDelegateFunc(Handle, FOnRadarSampleFileDownloadCompleteDelegate);
            _setOnRadarSampleFileUploadProgressDelegateFunc(Handle, FRadarSampleFileUploadProgressDelegate);
            _setOnRadarSampleFileUploadCompleteDelegateFunc(Handle, FOnRadarSampleFileUploadCompleteDelegate);
            // Firmware write progress and completion use their own pair of callbacks, separate
            // from the firmware package download pair below.
            _setOnRadarWriteFirmwareCompleteDelegateFunc(Handle, FOnRadarWriteFirmwareCompleteDelegate);
            _setOnRadarWriteFirmwareProgressDelegateFunc(Handle, FOnRadarWriteFirmwareProgressDelegate);
            
            // Firmware package availability and download callbacks, plus firmware update
            // availability and blacklist notification.
            _setOnRadarFirmwarePackageUpdateAvailableDelegateFunc(Handle, FOnRadarFirmwarePackageUpdateAvailableDelegate);
            _setOnRadarFirmwarePackageDownloadProgressDelegateFunc(Handle, FOnRadarFirmwarePackageDownloadProgressDelegate);
            _setOnRadarFirmwarePackageDownloadCompleteDelegateFunc(Handle, FOnRadarFirmwarePackageDownloadCompleteDelegate);
            _setOnRadarFirmwareUpdateAvailableDelegateFunc(Handle, FOnRadarFirmwareUpdateAvailableDelegate);
            _setOnRadarIsBlackListedDelegateFunc(Handle, FOnRadarIsBlackListedDelegate);
            
            // Pairs with OnRadarSensorActivationWriteCompletedEvent below, whose raising path
            // through RadarSensorActivationWriteCompleted appears at the top of this class.
            _setOnRadarSensorActivationWriteCompletedDelegateFunc(Handle, FOnRadarSensorActivationWriteCompletedDelegate);
        }

        #endregion

        #region Events

        /// <summary>
        /// Public events for consumers to subscribe to. Each is nullable, so any code raising one
        /// must first check for subscribers, as RadarSensorActivationWriteCompleted does. This
        /// first group covers device discovery.
        /// </summary>
        public event RadarDeviceDiscoveryStartedDelegate?       OnRadarDeviceDiscoveryStartedEvent;
        public event RadarDeviceDiscoveredDelegate?             OnRadarDeviceDiscoveredEvent;
        public event RadarDeviceDiscoveryFinishedDelegate?      OnRadarDeviceDiscoveryFinishedEvent;

        /// <summary>
        /// Operator status is exposed as a separate event from the radar status events further
        /// down.
        /// </summary>
        public event RadarOperatorStatusChangedDelegate?        OnRadarOperatorStatusChangedEvent;

        /// <summary>
        /// Connection and hardware warnings: reset, rear leg, initialisation failure and evaluation
        /// firmware.
        /// </summary>
        public event RadarNotifyResetConnectionDelegate?        OnRadarNotifyResetConnectionEvent;
        public event RadarNotifyRearLegNotOpenDelegate?         OnRadarNotifyRearLegNotOpenEvent;
        public event RadarNotifyHardwareInitializationFailDelegate? OnRadarNotifyHardwareInitializationFailEvent;
        public event RadarNotifyFirmwareIsEvaluationVersionDelegate? OnRadarNotifyFirmwareIsEvaluationVersionEvent;

        /// <summary>
        /// One event per synchronised unit, named Avr, Dsp and Pi.
        /// </summary>
        public event RadarDidSynchronizeAvrDelegate?            OnRadarDidSynchronizeAvrEvent;
        public event RadarDidSynchronizeDspDelegate?            OnRadarDidSynchronizeDspEvent;
        public event RadarDidSynchronizePiDelegate?             OnRadarDidSynchronizePiEvent;

        /// <summary>
        /// Status change events for the radar as a whole, its tilt/roll sensor, its battery and its
        /// peripherals.
        /// </summary>
        public event RadarStatusChangedDelegate?                OnRadarStatusChangedEvent;
        public event RadarTiltRollStatusChangedDelegate?        OnRadarTiltRollStatusChangedEvent;
        public event RadarBatteryStatusChangedDelegate?         OnRadarBatteryStatusChangedEvent;
        public event RadarPeripheralStatusChangedDelegate?      OnRadarPeripheralStatusChangedEvent;

        /// <summary>
        /// Raised for unsupported DSP firmware application, unsupported sensor model and
        /// unsupported license key.
        /// </summary>
        public event RadarNotSupportedDspFirmwareApplicationDelegate? OnRadarNotSupportedDspFirmwareApplicationEvent;
        public event RadarNotSupportedDspSensorModelDelegate?   OnRadarNotSupportedDspSensorModelEvent;
        public event RadarNotSupportedLicenseKeyDelegate?       OnRadarNotSupportedLicenseKeyEvent;

        /// <summary>
        /// Text messages from the device and the start of tracking.
        /// </summary>
        public event RadarTextMessageDelegate?                  OnRadarTextMessageEvent;
        public event RadarBeginTrackingDelegate?                OnRadarBeginTrackingEvent;

        /// <summary>
        /// Camera images and created PRC or log files.
        /// </summary>
        public event RadarCameraImagesAvailableDelegate?        OnRadarCameraImagesAvailableEvent;
        public event RadarPrcFileCreatedDelegate?               OnRadarPrcFileCreatedEvent;
        public event RadarLogFileCreatedDelegate?               OnRadarLogFileCreatedEvent;

        /// <summary>
        /// Sample file transfer events; download has availability, progress and completion, while
        /// upload has only progress and completion.
        /// </summary>
        public event RadarSampleFileDownloadAvailableDelegate?  OnRadarSampleFileDownloadAvailableEvent;
        public event RadarSampleFileDownloadProgressDelegate?   OnRadarSampleFileDownloadProgressEvent;
        public event RadarSampleFileDownloadCompleteDelegate?   OnRadarSampleFileDownloadCompleteEvent;
        public event RadarSampleFileUploadProgressDelegate?     OnRadarSampleFileUploadProgressEvent;
        public event RadarSampleFileUploadCompleteDelegate?     OnRadarSampleFileUploadCompleteEvent;
        
        /// <summary>
        /// Firmware write, firmware package and firmware update events, plus the blacklist
        /// notification.
        /// </summary>
        public event RadarWriteFirmwareProgressDelegate?        OnRadarWriteFirmwareProgressEvent;
        public event RadarWriteFirmwareCompleteDelegate?        OnRadarWriteFirmwareCompleteEvent;
        public event RadarFirmwarePackageUpdateAvailableDelegate?   OnRadarFirmwarePackageUpdateAvailableEvent;
        public event RadarFirmwarePackageDownloadProgressDelegate?  OnRadarFirmwarePackageDownloadProgressEvent;
        public event RadarFirmwarePackageDownloadCompleteDelegate?  OnRadarFirmwarePackageDownloadCompleteEvent;
        public event RadarFirmwareUpdateAvailableDelegate?      OnRadarFirmwareUpdateAvailableEvent;
        public event RadarIsBlackListedDelegate?                OnRadarIsBlackListedEvent;
        
        /// <summary>
        /// The only event in this file whose raising code is shown, in
        /// RadarSensorActivationWriteCompleted.
        /// </summary>
        public event RadarSensorActivationWriteCompletedDelegate?       OnRadarSensorActivationWriteCompletedEvent;


        #endregion

        #region Globals

        /// <summary>
        /// Sets the crash handler location
        /// </summary>
        public static void SetCrashHandlerLocation(string crashHandlerLocation)
        {
            // Only stores the path in the static CrashHandlerLocation; nothing is sent to the
            // native library here. The value is therefore shared by all managers.
            CrashHandlerLocation = crashHandlerLocation;
        }

        /// <summary>
        /// Gets the crash handler location
        /// </summary>
        public static string GetCrashHandlerLocation()
        {
            // Returns whatever SetCrashHandlerLocation last stored.
            return CrashHandlerLocation;
        }

        /// <summary>
        /// Causes an intentional access violation crash
        /// </summary>
        public static void CauseAccessViolation()
        {
            // The null-conditional invoke makes this a no-op while the native function field is
            // unset. The other native calls in this region call their fields directly and have no
            // such guard.
            _causeAccessViolationFunc?.Invoke();
        }

        /// <summary>
        /// Set the core application reference
        /// </summary>
        public static void SetCoreApplicationReference(UIntPtr coreApplicationReference)
        {
            // Stores the reference in the static CoreApplicationReference without passing it to
            // native code here.
            CoreApplicationReference = coreApplicationReference;
        }

        /// <summary>
        /// Gets the core application reference
        /// </summary>
        public UIntPtr GetCoreApplicationReference()
        {
            // Reads the value back from native code through _getCoreApplicationReferenceFunc
            // rather than returning CoreApplicationReference. It does not check Loaded first.
            return _getCoreApplicationReferenceFunc();
        }

        /// <summary>
        /// Sets bypassing the network proxy for communication to sensors/devices on local network
        /// </summary>
        public static void SetBypassNetworkProxy(bool bypassProxy)
        {
            // The value is always kept in _bypassNetworkProxy, even when the library is not loaded
            // yet.
            _bypassNetworkProxy = bypassProxy;
            // When not loaded, the method returns after storing the value, so no native call is
            // attempted.
            if (Loaded == false)
                return;
            
            // Forwarded to native code only when Loaded is true.
            _setBypassNetworkProxyFunc(bypassProxy);
        }

        /// <summary>
        /// Gets the default calibration configuration
        /// </summary>
        public static bool GetCalibrationCameraConfiguration(byte dspSensorModel,
                                                                CameraParameters cameraParameters,
                                                                out CameraConfig cameraConfig,
                                                                out Int32 errorCode)
        {
            // The out parameters get defaults first, so they are definitely assigned before being
            // passed by reference to native code. errorCode stays 0 unless the native side writes
            // into it, and the boolean result comes straight from the native call.
            cameraConfig = new CameraConfig();
            errorCode = 0;

            // The native function fills cameraConfig for the given sensor model and camera
            // parameters and reports success in its return value.
            return  _getCalibrationCameraConfigurationFunc(dspSensorModel, cameraParameters, ref cameraConfig, ref errorCode);
        }

        /// <summary>
        /// Gets the default still camera configuration
        /// </summary>
        public static bool GetCalibrationStillCameraConfiguration(byte dspSensorModel,
                                                                    CameraParameters cameraParameters,
                                                                    out CameraConfig cameraConfig,
                                                                    out Int32 errorCode)
        {
            // Same pattern as the calibration variant: default struct, zero error code, and a
            // native call that writes both by reference.
            cameraConfig = new CameraConfig();
            errorCode = 0;

            return  _getCalibrationStillCameraConfigurationFunc(dspSensorModel, cameraParameters, ref cameraConfig, ref errorCode);
        }

        /// <summary>
        /// Gets the default camera configuration
        /// </summary>
        public static bool GetStandardCameraConfiguration(byte dspSensorModel,
                                                            int ringBufferPretimeMs,
                                                            int ringBufferPosttimeMs,
                                                            CameraParameters cameraParameters,
                                                            out CameraConfig cameraConfig,
                                                            out Int32 errorCode)
        {
            // Defaults are set before the call, so a failed native call still leaves a defined but
            // empty configuration.
            cameraConfig = new CameraConfig();
            errorCode = 0;

            // The ring buffer times are passed in milliseconds exactly as given; this method does
            // not check their range.
            return  _getStandardCameraConfigurationFunc(    dspSensorModel,
                                                            ringBufferPretimeMs,
                                                            ringBufferPosttimeMs,
                                                            cameraParameters,
                                                            ref cameraConfig,
                                                            ref errorCode);
        }


        /// <summary>
        /// Gets the string represenation of dspFirmwareApplication
        /// </summary>
        public static void DspFirmwareApplicationString(byte dspFirmwareApplication,
                                                        out string dspFirmwareApplicationString)
        {
            // Allocation fills the 255-byte buffer with zeros. The native side receives a
            // reference to its first element plus its length, which bounds how much it may write.
            var strBuffer       = new byte[255];
            // The second constructor argument makes decoding throw DecoderFallbackException on
            // invalid UTF-8 bytes instead of inserting replacement characters.
            var utf8Encoding    = new UTF8Encoding(true, true);

            // The native function writes the name for the given byte code into the buffer.
            _dspFirmwareApplicationStringFunc(dspFirmwareApplication, ref strBuffer[0], strBuffer.Length);
            // GetString decodes all 255 bytes, so unused zero bytes become NUL characters, and
            // Trim strips them from both ends. For example, if the native side writes the three
            // bytes of "ABC", the result is "ABC" plus 252 NULs, trimmed to "ABC". A buffer the
            // native side leaves untouched yields an empty string.
            dspFirmwareApplicationString = utf8Encoding.GetString(strBuffer).Trim('\0');
        }

        /// <summary>
        /// Gets the string represenation of dspSensorModel
        /// </summary>
        public static void DspSensorModelString(byte dspSensorModel, out string dspSensorModelString)
        {
            // Same buffer protocol as DspFirmwareApplicationString: zeroed 255 bytes, pointer and
            // length to native code, UTF-8 decode, NUL trim.
            var strBuffer       = new byte[255];
            var utf8Encoding    = new UTF8Encoding(true, true);

            // Text longer than the buffer cannot be returned whole, because the native side is
            // told only 255 bytes are available.
            _dspSensorModelStringFunc(dspSensorModel, ref strBuffer[0], strBuffer.Length);
            dspSensorModelString = utf8Encoding.GetString(strBuffer).Trim('\0');
        }

        /// <summary>
        /// Gets the string represenation of dspSensorModel for CRM prefix
        /// </summary>
        public static void DspSensorModelCrmPrefix(byte dspSensorModel, out string dspSensorModelCrmPrefix)
        {
            // Buffer for the CRM prefix text of the sensor model, filled and decoded in the same
            // way as the other name lookups.
            var strBuffer       = new byte[255];
            var utf8Encoding    = new UTF8Encoding(true, true);

            _dspSensorModelCrmPrefixFunc(dspSensorModel, ref strBuffer[0], strBuffer.Length);
            // The strict decoder throws on invalid bytes, so a malformed native string surfaces as
            // an exception rather than garbled text.
            dspSensorModelCrmPrefix = utf8Encoding.GetString(strBuffer).Trim('\0');
        }

        /// <summary>
        /// Gets the short string represenation of dspSensorModel
        /// </summary>
        public static void DspShortSensorModelString(byte dspSensorModel, out string dspSensorModelString)
        {
            // Short-name variant of DspSensorModelString, using the same 255-byte protocol.
            var strBuffer       = new byte[255];
            var utf8Encoding    = new UTF8Encoding(true, true);

            _dspShortSensorModelStringFunc(dspSensorModel, ref strBuffer[0], strBuffer.Length);
            dspSensorModelString = utf8Encoding.GetString(strBuffer).Trim('\0');
        }

        /// <summary>
        /// Determines if dspSensorModel supports sensor activation with custom firmware via USB or ethernet
        /// </summary>
        public static bool DspSensorModelSupportsSensorActivation(byte dspSensorModel)
        {
            // Passes the model byte straight through; the method adds no checks of its own.
            return _dspSensorModelSupportsSensorActivationFunc(dspSensorModel);
        }

        /// <summary>
        /// Gets default eth0 network config with static IP
        /// </summary>
        public static void GetDefaultEth0StaticIpNetworkConfig(out NetworkConfig networkConfig)
        {
            // The struct is created with default values and passed by reference so the native side
            // can fill in the default settings.
            networkConfig = new NetworkConfig();

            _getDefaultEth0StaticIpNetworkConfigFunc(ref networkConfig);
        }

        /// <summary>
        /// Creates eth0 network config with configurable static ip/netmask/gateway addresses
        /// </summary>
        public static void CreateEth0StaticIpNetworkConfig(byte[]           ipAddress,
                                                            byte[]           netmask,
                                                            byte[]           gateway,
                                                            out NetworkConfig networkConfig)
        {
            // The struct starts with default values and is written by the native call.
            networkConfig = new NetworkConfig();

            // Each address array is passed by a reference to its first element with no length. The
            // native side therefore decides for itself how many bytes to read. Each array must be
            // non-empty, because indexing element 0 of an empty array throws
            // IndexOutOfRangeException, and must be at least as long as the native side reads.
            _createEth0StaticIpNetworkConfigFunc(ref ipAddress[0],
                                        ref netmask[0],
                                        ref gateway[0],
                                        ref networkConfig);
        }

        /// <summary>
        /// Gets default eth0 network config with static IP and DHCP server enabled
        /// </summary>
        public static void GetDefaultEth0StaticIpDhcpServerNetworkConfig(out NetworkConfig networkConfig)
        {
            // Default-initialised struct, filled by reference by the native side.
            networkConfig = new NetworkConfig();

            // The native function supplies the default static IP configuration with the DHCP
            // server turned on.
            _getDefaultEth0StaticIpdhcpServerNetworkConfigFunc(ref networkConfig);
        }

        /// <summary>
        /// Creates eth0 network config with configurable ip/netmask/gateway addresses with DHCP sever enabled
        /// </summary>
        public static void CreateEth0StaticIpDhcpServerNetworkConfig(byte[]           ipAddress,
                                                                        byte[]           netmask,
                                                                        byte[]           gateway,
                                                                        out NetworkConfig networkConfig)
        {
            // Same protocol as CreateEth0StaticIpNetworkConfig, with the DHCP server turned on.
            networkConfig = new NetworkConfig();

            // The address arrays are passed by reference to their first bytes without lengths, so
            // each must be non-empty.
            _createEth0StaticIpdhcpServerNetworkConfigFunc( ref ipAddress[0],
                                                                ref netmask[0],
                                                                ref gateway[0],
                                                                ref networkConfig);
        }

        /// <summary>
        /// Gets default eth0 network config with DHCP client enabled
        /// </summary>
        public static void GetDefaultEth0DhcpClientNetworkConfig(out NetworkConfig networkConfig)
        {
            // The native side fills the struct; nothing is checked here afterwards.
            networkConfig = new NetworkConfig();

            _getDefaultEth0DhcpClientNetworkConfigFunc(ref networkConfig);
        }

        /// <summary>
        /// Creates eth0 network config with DHCP client enabled
        /// </summary>
        public static void CreateEth0DhcpClientNetworkConfig(out NetworkConfig networkConfig)
        {
            // Needs no address inputs, because a DHCP client obtains its addresses from the
            // network.
            networkConfig = new NetworkConfig();

            _createEth0DhcpClientNetworkConfigFunc(ref networkConfig);
        }

        /// <summary>
        /// Gets list of supported WLAN0 network host 2.4GHz channels
        /// </summary>
        public static void SupportedChannelsWLAN0AccessPointHost2_4GHz(out List<uint> supportedChannelList)
        {
            // The native side may report at most 20 channels, because that is the capacity passed
            // with the buffer.
            const int supportedChannelListMaxSize = 20;
            var radarChannelList = new uint[supportedChannelListMaxSize];
            // The native side overwrites this count by reference; if it does not, the loop below
            // adds nothing and the list stays empty.
            var supportedChannelCount = 0;

            // Passes the first buffer element by reference, the capacity, and the count by
            // reference, so the native side can fill the array and report how many entries it
            // used.
            _supportedChannelsWlan0AccessPointHost24GHzFunc(ref radarChannelList[0],
                                        supportedChannelListMaxSize,
                                        ref supportedChannelCount);

            // A new list is built on every call, containing only the reported number of leading
            // entries. For example, a count of 3 copies radarChannelList[0] to [2]. Any count
            // above 20 would throw IndexOutOfRangeException, since the loop indexes the fixed
            // array directly.
            supportedChannelList = new List<uint>();
            for (var i = 0; i < supportedChannelCount; i++)
            {
                supportedChannelList.Add(radarChannelList[i]);
            }
        }

        /// <summary>
        /// Gets default WLAN0 access point 2.4GHZ network host static ip dhcp server config
        /// </summary>
        public static void GetDefaultWLAN0AccessPointHost2_4GHzStaticIPDHCPServerNetworkConfig(byte sensorModel,
                                                                                                int serialNumber,
                                                                                                out NetworkConfig networkConfig)
        {
            // The sensor model and serial number are passed as given and the native side fills the
            // struct; this method does not check them.
            networkConfig = new NetworkConfig();

            _getDefaultWlan0AccessPointHost24GHzStaticIpdhcpServerNetworkConfigFunc(sensorModel,
                                                        serialNumber,
                                                        ref networkConfig);
        }

        /// <summary>
        /// Creates WLAN0 network configuration for access point host 2.4GHz with static IP and DHCP server enabled
        /// </summary>
        public static void CreateWLAN0AccessPointHost2_4GHzStaticIPDHCPServerNetworkConfig(string               ssid,
                                                                                            string              password,
                                                                                            byte           channel,
                                                                                            byte[]       ipAddress,
                                                                                            byte[]       netmask,
                                                                                            byte[]       gateway,
                                                                                            out NetworkConfig   networkConfig)
        {
            // The struct starts with default values and is filled by the native call.
            networkConfig = new NetworkConfig();

            // Here true only controls the byte-order-mark preamble, which GetBytes never adds, so
            // the byte counts below equal the length of the encoded text.
            var utf8Encoding = new UTF8Encoding(true);
            // A null ssid or password makes GetBytes throw ArgumentNullException. An empty one
            // gives an empty array, and indexing its element 0 then throws
            // IndexOutOfRangeException, so both must be non-empty.
            var ssidBytes = utf8Encoding.GetBytes(ssid);
            var passwordBytes = utf8Encoding.GetBytes(password);

            // Text is passed as byte sequences with explicit lengths and no NUL terminator, while
            // the address arrays are passed without lengths. The channel byte is forwarded
            // unchecked; SupportedChannelsWLAN0AccessPointHost2_4GHz lists the values the native
            // side supports.
            _createWlan0AccessPointHost24GHzStaticIpdhcpServerNetworkConfigFunc(    ref ssidBytes[0],
                                                                        ssidBytes.Length,
                                                                        ref passwordBytes[0],
                                                                        passwordBytes.Length,
                                                                        channel,
                                                                        ref ipAddress[0],
                                                                        ref netmask[0],
                                                                        ref gateway[0],
                                                                        ref networkConfig);
        }

        /// <summary>
        /// Gets list of supported WLAN0 network host 5GHz channels
        /// </summary>
        /// <param name="wlan0Support5GHzChannels">Hardware supports 5GHz WLAN network mode</param>
        /// <param name="wlan0Support5GHzChannelsExtendedRange">Hardware supports Extended Range 5GHz WLAN network mode</param>
        public static void SupportedChannelsWlan0AccessPointHost5GHz(bool wlan0Support5GHzChannels,
                                                                                    bool wlan0Support5GHzChannelsExtendedRange,
                                                                                    out List<uint> supportedChannelList)
        {
            // Same fixed capacity of 20 entries as the 2.4 GHz list.
            const int supportedChannelListMaxSize = 20;
            var radarChannelList = new uint[supportedChannelListMaxSize];
            // This count is written by the native side. If it is left at 0, the returned list is
            // empty.
            var supportedChannelCount = 0;

            // The two hardware capability flags are passed as given, letting the native side
            // choose which 5 GHz channels to report.
            _supportedChannelsWlan0AccessPointHost5GHzFunc( wlan0Support5GHzChannels,
                                        wlan0Support5GHzChannelsExtendedRange,
                                        ref radarChannelList[0],
                                        supportedChannelListMaxSize,
                                        ref supportedChannelCount);

            // Copies only the first supportedChannelCount entries. A count of 0 gives an empty
            // list, and a count above 20 would index past the array.
            supportedChannelList = new List<uint>();
            for (var i = 0; i < supportedChannelCount; i++)
            {
                supportedChannelList.Add(radarChannelList[i]);
            }
        }

        /// <summary>
        /// Gets default get WLAN0 network host 5GHz static ip dhcp server config
        /// </summary>
        public static void GetDefaultWlan0AccessPointHost5GHzStaticIpDhcpServerNetworkConfig(byte sensorModel,
                                                                                                int serialNumber,
                                                                                                out NetworkConfig networkConfig)
        {
            // Same as the 2.4 GHz default but for 5 GHz; the native side fills the struct from the
            // sensor model and serial number.
            networkConfig = new NetworkConfig();

            _getDefaultWlan0AccessPointHost5GHzStaticIpdhcpServerNetworkConfigFunc(  sensorModel,
                                                        serialNumber,
                                                        ref networkConfig);
        }

        /// <summary>
        /// Creates WLAN0 network configuration for access point host 5GHz with static IP and DHCP server enabled
        /// </summary>
        public static void CreateWlan0AccessPointHost5GHzStaticIpDhcpServerNetworkConfig(string               ssid,
                                                                                            string              password,
                                                                                            byte           channel,
                                                                                            byte[]       ipAddress,
                                                                                            byte[]       netmask,
                                                                                            byte[]       gateway,
                                                                                            out NetworkConfig   networkConfig)
        {
            // The struct is created with defaults and written by the native call.
            networkConfig = new NetworkConfig();

            // GetBytes does not add a byte-order mark here either, so lengths match the encoded
            // text.
            var utf8Encoding = new UTF8Encoding(true);
            var ssidBytes = utf8Encoding.GetBytes(ssid);
            var passwordBytes = utf8Encoding.GetBytes(password);

            // Same argument layout as the 2.4 GHz creator: text bytes with lengths, channel byte,
            // then three address arrays referenced from element 0, with no lengths passed for the
            // addresses.
            _createWlan0AccessPointHost5GHzStaticIpdhcpServerNetworkConfigFunc(   ref ssidBytes[0],
                                                                        ssidBytes.Length,
                                                                        ref passwordBytes[0],
                                                                        passwordBytes.Length,
                                                                        channel,
                                                                        ref ipAddress[0],
                                                                        ref netmask[0],
                                                                        ref gateway[0],
                                                                        ref networkConfig);
        }

        /// <summary>
        /// Gets the default wlan0 access point client static ip network config
        /// </summary>
        public static void GetDefaultWlan0AccessPointClientStaticIpNetworkConfig(byte sensorModel,
                                                                                    int serialNumber,
                                                                                    out NetworkConfig networkConfig)
        {
            // Default client configuration derived on the native side from sensor model and serial
            // number.
            networkConfig = new NetworkConfig();

            _getDefaultWlan0AccessPointClientStaticIpNetworkConfigFunc(    sensorModel,
                                                        serialNumber,
                                                        ref networkConfig);
        }

        /// <summary>
        /// Creates the wlan0 access point client static ip network config
        /// </summary>
        public static void CreateWlan0AccessPointClientStaticIpNetworkConfig(  string               ssid,
                                                                                            string              password,
                                                                                            byte[]       ipAddress,
                                                                                            byte[]       netmask,
                                                                                            byte[]       gateway,
                                                                                            out NetworkConfig   networkConfig)
        {
            // The struct is default-initialised and filled by the native call.
            networkConfig = new NetworkConfig();

            // The ssid and password must both be non-empty, since their first bytes are referenced
            // below.
            var utf8Encoding = new UTF8Encoding(true);
            var ssidBytes = utf8Encoding.GetBytes(ssid);
            var passwordBytes = utf8Encoding.GetBytes(password);

            // Client mode takes no channel, unlike the access point host creators; otherwise it
            // uses the same byte-and-length protocol.
            _createWlan0AccessPointClientStaticIpNetworkConfigFunc(   ref ssidBytes[0],
                                                                        ssidBytes.Length,
                                                                        ref passwordBytes[0],
                                                                        passwordBytes.Length,
                                                                        ref ipAddress[0],
                                                                        ref netmask[0],
                                                                        ref gateway[0],
                                                                        ref networkConfig);
        }

        /// <summary>
        /// Gets the default wlan0 network access point client dhcp client network config
        /// </summary>
        public static void GetDefaultWlan0AccessPointClientDhcpClientNetworkConfig(byte sensorModel,
                                                                                    int serialNumber,
                                                                                    out NetworkConfig networkConfig)
        {
            // The native side fills the struct for DHCP client mode from the sensor model and
            // serial number.
            networkConfig = new NetworkConfig();

            _getDefaultWlan0AccessPointClientDhcpClientNetworkConfigFunc(  sensorModel,
                                                        serialNumber,
                                                        ref networkConfig);
        }

        /// <summary>
        /// Creates the wlan0 access point client dhcp client network config
        /// </summary>
        public static void CreateWlan0AccessPointClientDhcpClientNetworkConfig(    string               ssid,
                                                                                            string              password,
                                                                                            out NetworkConfig   networkConfig)
        {
            // The struct is default-initialised and filled by the native call.
            networkConfig = new NetworkConfig();

            // Encoding rules are the same as the other WLAN creators: UTF-8, no BOM, no
            // terminator.
            var utf8Encoding = new UTF8Encoding(true);
            var ssidBytes = utf8Encoding.GetBytes(ssid);
            var passwordBytes = utf8Encoding.GetBytes(password);


            // Only ssid and password are sent, because the device obtains its addresses as a DHCP
            // client.
            _createWlan0AccessPointClientDhcpClientNetworkConfigFunc( ref ssidBytes[0],
                                                                        ssidBytes.Length,
                                                                        ref passwordBytes[0],
                                                                        passwordBytes.Length,
                                                                        ref networkConfig);
        }


        /// <summary>
        /// Creates a MorphTrajectory
        /// </summary>
        public static UIntPtr CreateMorphTrajectory()
        {
            // Returns the native handle unchanged. The caller owns it and releases it with
            // DestroyMorphTrajectory.
            return _createMorphTrajectoryFunc();
        }

        /// <summary>
        /// Destroys a MorphTrajectory
        /// </summary>
        public static void DestroyMorphTrajectory(UIntPtr morphHandle)
        {
            // The handle must come from CreateMorphTrajectory and must not be used after this
            // call.
            _destroyMorphTrajectoryFunc(morphHandle);
        }

        /// <summary>
        /// Clears morph polynomials
        /// </summary>
        public static void MorphTrajectoryClear(UIntPtr morphHandle)
        {
            // Resets the trajectory behind the handle while keeping the handle itself valid.
            _morphTrajectoryClearFunc(morphHandle);
        }

        /// <summary>
        /// Sets morph polynomials and flightTimes
        /// </summary>
        public static void MorphTrajectorySet(   UIntPtr                     morphHandle,
                                                                    float[]             polyX,
                                                                    float[]             polyY,
                                                                    float[]             polyZ,
                                                                    float               flightTime,
                                                                    float               currentTime)
        {
            // The polynomial arrays are passed by reference to their first elements with no
            // lengths, so each must be non-empty and hold as many values as the native side reads.
            // The flight time and current time are passed through unchanged.
            _morphTrajectorySetFunc(  morphHandle,
                        ref polyX[0],
                        ref polyY[0],
                        ref polyZ[0],
                        flightTime,
                        currentTime);
        }

        /// <summary>
        /// Gets the current polynomial, flightTime used internally by MorphTrajectory library
        /// </summary>
        public static void MorphTrajectoryGetCurrent(UIntPtr                 morphHandle,
                                                                        out float[]         polyX,
                                                                        out float[]         polyY,
                                                                        out float[]         polyZ,
                                                                        out float           flightTime,
                                                                        float               currentTime)
        {
            // Each axis array gets exactly five elements before the native call writes into it, so
            // the native side may write at most five floats per axis. New arrays are returned on
            // every call.
            polyX = new float[5];
            polyY = new float[5];
            polyZ = new float[5];
            // Set to 0 so it is definitely assigned; the native call then overwrites it by
            // reference.
            flightTime = 0;
            // currentTime is an input only; the polynomials and flight time are the outputs.
            _morphTrajectoryGetCurrentFunc(morphHandle, ref polyX[0], ref polyY[0], ref polyZ[0], ref flightTime, currentTime);
        }


        /// <summary>
        /// Create new CamParams object
        /// </summary>
        public static UIntPtr NewCamParams()
        {
            // The caller owns the returned native object and must pass it to DestroyCamParams once
            // it is no longer needed.
            return _newCamParamsFunc();
        }

        /// <summary>
        /// Destroy CamParams object
        /// </summary>
        public static void DestroyCamParams(UIntPtr camParamsPointer)
        {
            // The pointer must come from NewCamParams and must not be used afterwards.
            _destroyCamParamsFunc(camParamsPointer);
        }

        /// <summary>
        /// Finds camera mode from radar provided camera configuration that matches local defined camera modes
        /// </summary>
        public static bool FindCameraModeFromCameraConfig(CameraModes cameraModes,
                                                                        CameraConfig cameraConfig,
                                                                        out CameraMode radarCamMode)
        {
            // Default mode, overwritten by the native call when a matching mode is found. The
            // returned bool reports whether a match was found.
            radarCamMode = new CameraMode();

            return _findCameraModeFromCameraConfigFunc(cameraModes, cameraConfig, ref radarCamMode);
        }

        /// <summary>
        /// Initializes the CamParams from the radar provided camera parameters with a optional camera mode
        /// This is for initializing CamParams used when creating ball and club mountain instances
        /// </summary>
        public static bool InitCamParamsFromCameraParametersWithCameraMode(   UIntPtr localCamParams,
                                                                            CameraParameters radarCameraParameters,
                                                                            CameraMode radarCameraMode)
        {
            // Fills the native CamParams object behind localCamParams, which must be a live
            // pointer from NewCamParams.
            return _initCamParamsFromCameraParametersWithCameraModeFunc(localCamParams, radarCameraParameters, radarCameraMode);
        }

        /// <summary>
        /// Initializes the CamParams from the radar provided camera parameters without a camera mode
        /// This is for initializing CamParams used when creating ball mountain instance only
        /// </summary>
        public static bool InitCamParamsFromCameraParametersWithoutCameraMode(  UIntPtr localCamParams,
                                                                                CameraParameters radarCameraParameters)
        {
            // Same as the variant with camera mode, but without one.
            return _initCamParamsFromCameraParametersWithoutCameraModeFunc(localCamParams, radarCameraParameters);
        }

        /// <summary>
        /// Initializes the radar antenna CamParams and world CamParams
        /// </summary>
        public static bool InitCamParamsFromAntennaSensorPositionOrientation(    UIntPtr camParamsField,
                                                                                UIntPtr camParamsAntenna,
                                                                                Vector3F sensorPosition,
                                                                                YawPitchRoll sensorOrientation )
        {
            // Both CamParams pointers are written by the native side. Position and orientation are
            // passed by reference to this method's own parameters, so reassignments made by native
            // code do not reach the caller's variables.
            return _initCamParamsFromAntennaSensorPositionOrientationFunc( camParamsField, camParamsAntenna, ref sensorPosition, ref sensorOrientation);
        }

        /// <summary>
        /// Initializes the CamParams with the minimum distortion coefficients
        /// </summary>
        public static bool InitCamParamsWithValues(  UIntPtr camParams,
                                                    Vector3F pos,
                                                    YawPitchRoll ypr,
                                                    double f,
                                                    Vector2F p,
                                                    int width,
                                                    int height,
                                                    float[] distCoeffs)
        {
            // All values are forwarded unchanged, including the distortion coefficient array,
            // whose length is not checked here.
            return _initCamParamsWithValuesFunc(camParams, pos, ypr, f, p, width, height, distCoeffs);
        }

        /// <summary>
        /// Gets the CamParams values/cameraParameters/cameraMode from CamParams
        /// </summary>
        public static void GetCamParamsValues(  UIntPtr camParams,
                                                out CameraParameters cameraParameters,
                                                out CameraMode cameraMode)
        {
            // Both outputs start as defaults and are overwritten by reference from the native
            // CamParams object.
            cameraParameters = new CameraParameters();
            cameraMode = new CameraMode();

            _getCamParamsValuesFunc(camParams, ref cameraParameters, ref cameraMode);
        }

        /// <summary>
        /// Gets the boresight and horizon points from radar antenna CamParam and world CamParam
        /// </summary>
        public static bool GetSportProjectionPoints(    UIntPtr camParamsAntenna,
                                                        UIntPtr camParamsWorld,
                                                        int pointCount,
                                                        out Vector2F[] radarBoresightPoints,
                                                        out Vector2F[] horizonPoints)
        {
            // Both arrays are sized to pointCount. A negative count throws OverflowException here,
            // and a count of 0 makes the element-0 references below throw
            // IndexOutOfRangeException.
            radarBoresightPoints = new Vector2F[pointCount];

            horizonPoints = new Vector2F[pointCount];

            // The native side fills both arrays from their first elements and is given pointCount
            // to know how many points to write. Its bool result is returned unchanged.
            return _getSportProjectionPointsFunc(camParamsAntenna,
                                                    camParamsWorld,
                                                    pointCount,
                                                    ref radarBoresightPoints[0],
                                                    ref horizonPoints[0]);
        }


        /// <summary>
        /// Unit test callbacks
        /// </summary>
        public void TestCallbacks()
        {
            // Does nothing when the library is not loaded.
            if (Loaded == false)
                return;

            // Asks the native side to fire callbacks for this instance's Handle, exercising the
            // registrations made in SetupBase.
            _testCallbacksFunc(Handle);
        }


        /// <summary>
        /// Determines type of sport form factor in use
        /// </summary>
        public SportTypeEnum SportType()
        {
            // When not loaded, StSportRadar is returned as the fallback instead of asking native
            // code.
            if (Loaded == false)
                return SportTypeEnum.StSportRadar;

            // The cast to the enum does no validation, so an integer outside the declared members
            // passes through as an unnamed enum value.
            return (SportTypeEnum)_sportTypeFunc(Handle);
        }


        /// <summary>
        /// Finds serial port devices
        /// </summary>
        public void FindSerialPortDevices()
        {
            // Starts a serial port search. The results are read afterwards through
            // GetSerialPortDeviceCount and GetSerialPortDeviceName.
            if (Loaded == false)
                return;

            _findSerialPortDevicesFunc(Handle);
        }

        /// <summary>
        /// Gets number of found serial port devices
        /// </summary>
        public Int32 GetSerialPortDeviceCount()
        {
            // Returns 0 when not loaded, so a loop over device indices runs no iterations.
            if (Loaded == false)
                return 0;

            return _getSerialPortDeviceCountFunc(Handle);
        }

        /// <summary>
        /// Gets serial port device name at specified index
        /// </summary>
        public bool GetSerialPortDeviceName(Int32 index, out string deviceName)
        {
            // Assigned first so the out parameter is set even when the early return is taken.
            deviceName = "";
            if (Loaded == false)
                return false;

            var strBuffer       = new byte[255];
            var utf8Encoding    = new UTF8Encoding(true, true);
            // The index is passed unchecked, and the native side reports success in its return
            // value.
            var result          = _getSerialPortDeviceNameFunc(Handle, index, ref strBuffer[0], strBuffer.Length);
            // The buffer is decoded whatever the result is. If the native side wrote nothing, the
            // zeroed buffer decodes to 255 NULs, which trim to an empty string.
            deviceName = utf8Encoding.GetString(strBuffer).Trim('\0');

            return result;
        }

        /// <summary>
        /// Opens serial port device
        /// </summary>
        /// <param name="deviceName">Serial port device name</param>
        public void OpenSerialPortConnection(string deviceName)
        {
            // When not loaded the request is ignored and no error is reported.
            if (Loaded == false)
                return;

            var utf8Encoding    = new UTF8Encoding(true);
            // The name is sent as UTF-8 bytes with an explicit length and no terminator. An empty
            // name gives an empty array, and indexing element 0 of it throws
            // IndexOutOfRangeException.
            var deviceNameBytes = utf8Encoding.GetBytes(deviceName);
            _openSerialPortConnectionFunc(Handle, ref deviceNameBytes[0], deviceNameBytes.Length);
        }

        /// <summary>
        /// Finds tcp network devices
        /// </summary>
        public void FindTcpDevices()
        {
            // Starts a network device search; the results are read through GetTcpDeviceCount and
            // the index-based getters below.
            if (Loaded == false)
                return;

            _findTcpDevicesFunc(Handle);
        }

        /// <summary>
        /// Gets number of found tcp network devices
        /// </summary>
        public Int32 GetTcpDeviceCount()
        {
            // Returns 0 when not loaded, so callers see an empty device list.
            if (Loaded == false)
                return 0;

            return _getTcpDeviceCountFunc(Handle);
        }

        /// <summary>
        /// Gets tcp network device name at specified index
        /// </summary>
        public bool GetTcpDeviceName(Int32 index, out string deviceName)
        {
            // Same pattern as GetSerialPortDeviceName: empty default, early return when not
            // loaded, then a decoded 255-byte buffer.
            deviceName = "";
            if (Loaded == false)
                return false;

            var strBuffer       = new byte[255];
            var utf8Encoding    = new UTF8Encoding(true, true);
            // The native side reports whether the index was valid and writes the name into the
            // buffer.
            var result          = _getTcpDeviceNameFunc(Handle, index, ref strBuffer[0], strBuffer.Length);
            deviceName = utf8Encoding.GetString(strBuffer).Trim('\0');

            return result;
        }

        /// <summary>
        /// Gets tcp network device host at specified index
        /// </summary>
        public bool GetTcpDeviceHost(Int32 index, out string deviceName)
        {
            // Even though the out parameter is named deviceName, this method returns the host text
            // for the device at that index.
            deviceName = "";
            if (Loaded == false)
                return false;

            var strBuffer       = new byte[255];
            var utf8Encoding    = new UTF8Encoding(true, true);
            // The buffer is decoded and trimmed the same way whether or not the native call
            // succeeded.
            var result          = _getTcpDeviceHostFunc(Handle, index, ref strBuffer[0], strBuffer.Length);
            deviceName = utf8Encoding.GetString(strBuffer).Trim('\0');

            return result;
        }

        /// <summary>
        /// Gets tcp network device port at specified index
        /// </summary>
        public bool GetTcpDevicePort(int index, out uint devicePort)
        {
            // The port stays 0 when not loaded or when the native side does not write it.
            devicePort = 0;
            if (Loaded == false)
                return false;

            // The native side writes the port by reference and reports success in its return
            // value.
            return _getTcpDevicePortFunc(Handle, index, ref devicePort);
        }

        /// <summary>
        /// Opens connect to tcp network device
        /// </summary>
        /// <param name="deviceHost">Host IP for tcp network device</param>
        /// <param name="devicePort">Port number for tcp network device</param>
        public void OpenTcpConnection(string deviceHost, UInt32 devicePort)
        {
            // Ignored when the library is not loaded.
            if (Loaded == false)
                return;

            var utf8Encoding    = new UTF8Encoding(true);
            // A host string that encodes to zero bytes makes the element-0 reference below throw
            // IndexOutOfRangeException.
            var deviceHostBytes = utf8Encoding.GetBytes(deviceHost);

            // The host is sent as bytes with an explicit length and no terminator, and the port is
            // passed unchanged.
            _openTcpConnectionFunc(Handle, ref deviceHostBytes[0], deviceHostBytes.Length, devicePort);
        }

        /// <summary>
        /// End active device connection
        /// </summary>
        public void CloseConnection()
        {
            // A no-op when not loaded; otherwise the native side ends the connection for this
            // Handle.
            if (Loaded == false)
                return;

            _closeConnectionFunc(Handle);
        }

        /// <summary>
        /// Determines if there is active device connection
        /// </summary>
        public bool Active()
        {
            // Reports false when not loaded, the same as having no active connection.
            if (Loaded == false)
                return false;

            return _activeFunc(Handle);
        }

        /// <summary>
        /// Gets IO status element for active device connection or closed
        /// </summary>
        public IoStatusEnum IoStatus()
        {
            // Reports a closed status when the library is not loaded.
            if (Loaded == false)
                return IoStatusEnum.IosClosed;

            // Casting the native integer does not check it against the declared IoStatusEnum
            // members.
            return (IoStatusEnum)_ioStatusFunc(Handle);
        }

        /// <summary>
        /// Determines if avr is connected
        /// </summary>
        public bool AvrConnected()
        {
            // Like the other state queries below, this returns false when not loaded, so callers
            // cannot tell an unloaded library apart from a negative answer.
            if (Loaded == false)
                return false;

            return _avrConnectedFunc(Handle);
        }

        /// <summary>
        /// Determines if dsp is powered off
        /// </summary>
        public bool DspPowerOff()
        {
            // Returns false when not loaded, which reads as "not powered off" even though no
            // device was asked.
            if (Loaded == false)
                return false;

            return _dspPowerOffFunc(Handle);
        }

        /// <summary>
        /// Determines if tilt roll sensor is leveling
        /// </summary>
        public bool Leveling()
        {
            // Returns false when not loaded; otherwise it reports the native tilt/roll leveling
            // state.
            if (Loaded == false)
                return false;

            return _levelingFunc(Handle);
        }

        /// <summary>
        /// Determines if dsp is connected
        /// </summary>
        public bool DspConnected()
        {
            // Returns false when not loaded; otherwise it reports the native DSP connection state.
            if (Loaded == false)
                return false;

            return _dspConnectedFunc(Handle);
        }

        /// <summary>
        /// Determines if dsp is arming
        /// </summary>
        public bool DspArming()
        {
            // Returns false when not loaded; otherwise it reports whether the DSP is arming.
            if (Loaded == false)
                return false;

            return _dspArmingFunc(Handle);
        }

        /// <summary>
        /// Determines if dsp is armed
        /// </summary>
        public bool DspArmed()
        {
            // Returns false when not loaded; otherwise it reports whether the DSP is armed.
            if (Loaded == false)
                return false;

            return _dspArmedFunc(Handle);
        }

        /// <summary>
        /// Determines if dsp is tracking
        /// </summary>
        public bool DspTracking()
        {
            // Returns false when not loaded; otherwise it reports whether the DSP is tracking.
            if (Loaded == false)
                return false;

            return _dspTrackingFunc(Handle);
        }

        /// <summary>
        /// Gets dsp temperature
        /// </summary>
        public Int32 DspTemperature()
        {
            // Returns 0 when not loaded, which cannot be told apart from a real reading of 0.
            if (Loaded == false)
                return 0;

            return _dspTemperatureFunc(Handle);
        }

        /// <summary>
        /// Gets power save mode
        /// </summary>
        public bool PowerSaveMode()
        {
            // Returns false when not loaded; otherwise it reports the native power save state.
            if (Loaded == false)
                return false;

            return _powerSaveModeFunc(Handle);
        }

        /// <summary>
        /// Determines if battery external power is connected
        /// </summary>
        public bool BatteryExternalPowerConnected()
        {
            // Returns false when not loaded; otherwise it reports whether external power is
            // connected.
            if (Loaded == false)
                return false;

            return _batteryExternalPowerConnectedFunc(Handle);
        }

        /// <summary>
        /// Determines if battery is charging
        /// </summary>
        public bool BatteryCharging()
        {
            // Returns false when not loaded; otherwise it reports whether the battery is charging.
            if (Loaded == false)
                return false;

            return _batteryChargingFunc(Handle);
        }

        /// <summary>
        /// Gets battery percentage level
        /// </summary>
        public UInt32 BatteryPercentageLevel()
        {
            // Returns 0 when not loaded; otherwise the native percentage is returned without range
            // checking.
            if (Loaded == false)
                return 0;

            return _batteryPercentageLevelFunc(Handle);
        }

        /// <summary>
        /// Determines if avr is in bootman mode
        /// </summary>
        public bool AvrInBootman()
        {
            // Returns false when not loaded; otherwise it reports whether the Avr unit is in
            // bootman mode.
            if (Loaded == false)
                return false;

            return _avrInBootmanFunc(Handle);
        }

        /// <summary>
        /// Gets avr firmware version
        /// </summary>
        public void AvrFirmwareVersion(out string avrFirmwareVersionString)
        {
            // Set to an empty string first so the out parameter is assigned even on the early
            // return.
            avrFirmwareVersionString = "";
            if (Loaded == false)
                return;

            var strBuffer       = new byte[255];
            var utf8Encoding    = new UTF8Encoding(true, true);

            // The native side writes the version text into the zeroed 255-byte buffer.
            _avrFirmwareVersionFunc(Handle, ref strBuffer[0], strBuffer.Length);
            // Unused bytes decode to NULs and are trimmed, so an unwritten buffer gives an empty
            // string.
            avrFirmwareVersionString = utf8Encoding.GetString(strBuffer).Trim('\0');
        }

        /// <summary>
        /// Gets avr hardware application ID
        /// </summary>
        public byte AvrHardwareApplicationID()
        {
            // Returns 0 when not loaded.
            if (Loaded == false)
                return 0;

            // Passes the native byte back unchanged.
            return _avrHardwareApplicationIDFunc(Handle);
        }
    
        #endregion
}
