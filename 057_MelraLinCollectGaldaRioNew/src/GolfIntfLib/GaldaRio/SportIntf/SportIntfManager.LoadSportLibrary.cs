/*
 * Loads a native library from a folder beside the executing assembly and checks that it exports
 * 206 named functions. It then binds each function to a static delegate field, which later calls
 * go through. Lookups run in twelve groups; the first group with a missing export frees the
 * library and returns false before any field is written. Only after every group passes are the
 * delegates created, the Loaded flag set, and the stored proxy-bypass flag passed to the library.
 * The Loaded flag makes any later call return at once without touching the library again.
 */
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport;
using System;

using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.SportIntf
{
    public partial class SportIntfManager
    {
        /// <summary>
        /// Returns true when the library is usable, either because an earlier call finished loading
        /// it or because this call loaded it and resolved every export. Returns false, with
        /// dllPointer set to IntPtr.Zero, when LoadLibrary fails or any single export is absent. In
        /// that case the handle has already been released and Loaded stays false, so the method can
        /// be called again. On success, dllPointer holds the module handle, and the module must
        /// stay loaded while the bound delegates are in use, because they point into its code.
        /// </summary>
        public static Boolean LoadSportLibrary(String dllFilename, out IntPtr dllPointer)
        {
            // The out parameter must be assigned on every path. Starting it at IntPtr.Zero means
            // every early return, including the already-loaded one, hands back zero unless the
            // full load below succeeds.
            dllPointer = IntPtr.Zero;
            // Guards against loading twice. Without this check, a second call would run
            // LoadLibrary again, raising the module's reference count, and would rebind every
            // delegate field. Loaded is set only at the very end, so a failed earlier attempt does
            // not trip this check.
            if (Loaded)
            {
                // Reports success while dllPointer stays IntPtr.Zero. A caller that needs the
                // handle must keep the one from the first successful call, because this path does
                // not hand it out again.
                return true;
            }
            // Puts the folder next to this assembly, extended by SubDirectory(), on the process
            // DLL search path before loading. For example, with the assembly at C:\App\Lib.dll and
            // SubDirectory() returning "x", the folder searched is C:\App\x. This lets a bare
            // dllFilename, and any DLLs that library itself imports, be found there.
            // SetDllDirectory replaces any directory set earlier in the process, and the setting
            // stays in force after this method returns.
            UnsafeNativeMethods.SetDllDirectory(Path.Combine( Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) , SubDirectory()));
            // Maps the module into the process. A full path in dllFilename is loaded directly,
            // while a bare file name is looked up through the search path set just above. Every
            // GetProcAddress below queries the handle returned here.
            dllPointer = UnsafeNativeMethods.LoadLibrary(dllFilename);
            // A zero handle means the file or one of its dependencies could not be loaded. Nothing
            // has been acquired yet, so there is nothing to free, and dllPointer is already zero
            // for the false return.
            if (dllPointer == IntPtr.Zero) return false;

            // First group of 11 exports. GetProcAddress matches the exact, case-sensitive export
            // name, so the string literal must match the native symbol rather than the C# field:
            // the 'CRM' spelling here pairs with the '_dspSensorModelCrmPrefixFunc' field below. A
            // missing name yields IntPtr.Zero instead of an exception, which is why every result
            // is tested.
            IntPtr causeAccessViolationPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "causeAccessViolation");
            IntPtr getCoreApplicationReferencePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "getCoreApplicationReference");
            IntPtr setBypassNetworkProxyPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "setBypassNetworkProxy");
            IntPtr getCalibrationCameraConfigurationPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "getCalibrationCameraConfiguration");
            IntPtr getCalibrationStillCameraConfigurationPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "getCalibrationStillCameraConfiguration");
            IntPtr getStandardCameraConfigurationPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "getStandardCameraConfiguration");
            IntPtr dspFirmwareApplicationStringPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "dspFirmwareApplicationString");
            IntPtr dspSensorModelStringPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "dspSensorModelString");
            IntPtr dspSensorModelCRMPrefixPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "dspSensorModelCRMPrefix");
            IntPtr dspShortSensorModelStringPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "dspShortSensorModelString");
            IntPtr dspSensorModelSupportsSensorActivationPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "dspSensorModelSupportsSensorActivation");
            // All-or-nothing check for the group: a single zero pointer fails the whole load.
            // Addresses are resolved now, but delegates are created only after every group has
            // passed. Because of that, a library that exports only part of the set never leaves
            // some fields bound and others not.
            if ((causeAccessViolationPtr == IntPtr.Zero) ||
                (getCoreApplicationReferencePtr == IntPtr.Zero) ||
                (setBypassNetworkProxyPtr == IntPtr.Zero) ||
                (getCalibrationCameraConfigurationPtr == IntPtr.Zero) ||
                (getCalibrationStillCameraConfigurationPtr == IntPtr.Zero) ||
                (getStandardCameraConfigurationPtr == IntPtr.Zero) ||
                (dspFirmwareApplicationStringPtr == IntPtr.Zero) ||
                (dspSensorModelStringPtr == IntPtr.Zero) ||
                (dspSensorModelCRMPrefixPtr == IntPtr.Zero) ||
                (dspShortSensorModelStringPtr == IntPtr.Zero) ||
                (dspSensorModelSupportsSensorActivationPtr == IntPtr.Zero))
            {
                // Releases the handle taken by LoadLibrary so a rejected library is not left
                // mapped by this call. FreeLibrary lowers the module's reference count and unloads
                // the module when the count reaches zero.
                UnsafeNativeMethods.FreeLibrary(dllPointer);
                // Clears the out value so the caller never receives a handle that has just been
                // freed.
                dllPointer = IntPtr.Zero;
                // Loaded is still false here, so a later call repeats the whole sequence,
                // including SetDllDirectory and LoadLibrary.
                return false;
            }
            // Second group: 16 exports named for ETH0 and WLAN0 settings, mostly getDefault/create
            // pairs plus two supportedChannels entries. The native names keep the '2_4GHz'
            // underscore, while the matching C# fields further down use '24GHz'. Renaming either
            // side must leave these string literals exactly as they are.
            IntPtr getDefaultETH0StaticIPNetworkConfigPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "getDefaultETH0StaticIPNetworkConfig");
            IntPtr createETH0StaticIPNetworkConfigPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "createETH0StaticIPNetworkConfig");
            IntPtr getDefaultETH0StaticIPDHCPServerNetworkConfigPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "getDefaultETH0StaticIPDHCPServerNetworkConfig");
            IntPtr createETH0StaticIPDHCPServerNetworkConfigPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "createETH0StaticIPDHCPServerNetworkConfig");
            IntPtr getDefaultETH0DHCPClientNetworkConfigPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "getDefaultETH0DHCPClientNetworkConfig");
            IntPtr createETH0DHCPClientNetworkConfigPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "createETH0DHCPClientNetworkConfig");
            IntPtr supportedChannelsWLAN0AccessPointHost2_4GHzPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "supportedChannelsWLAN0AccessPointHost2_4GHz");
            IntPtr getDefaultWLAN0AccessPointHost2_4GHzStaticIPDHCPServerNetworkConfigPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "getDefaultWLAN0AccessPointHost2_4GHzStaticIPDHCPServerNetworkConfig");
            IntPtr createWLAN0AccessPointHost2_4GHzStaticIPDHCPServerNetworkConfigPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "createWLAN0AccessPointHost2_4GHzStaticIPDHCPServerNetworkConfig");
            IntPtr supportedChannelsWLAN0AccessPointHost5GHzPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "supportedChannelsWLAN0AccessPointHost5GHz");
            IntPtr getDefaultWLAN0AccessPointHost5GHzStaticIPDHCPServerNetworkConfigPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "getDefaultWLAN0AccessPointHost5GHzStaticIPDHCPServerNetworkConfig");
            IntPtr createWLAN0AccessPointHost5GHzStaticIPDHCPServerNetworkConfigPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "createWLAN0AccessPointHost5GHzStaticIPDHCPServerNetworkConfig");
            IntPtr getDefaultWLAN0AccessPointClientStaticIPNetworkConfigPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "getDefaultWLAN0AccessPointClientStaticIPNetworkConfig");
            IntPtr createWLAN0AccessPointClientStaticIPNetworkConfigPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "createWLAN0AccessPointClientStaticIPNetworkConfig");
            IntPtr getDefaultWLAN0AccessPointClientDHCPClientNetworkConfigPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "getDefaultWLAN0AccessPointClientDHCPClientNetworkConfig");
            IntPtr createWLAN0AccessPointClientDHCPClientNetworkConfigPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "createWLAN0AccessPointClientDHCPClientNetworkConfig");
            // Fails the load if any of the 16 names above is absent. Each block returns before the
            // next block's lookups run, so a library missing an export in this group is never
            // queried for any later name.
            if ((getDefaultETH0StaticIPNetworkConfigPtr == IntPtr.Zero) ||
                (createETH0StaticIPNetworkConfigPtr == IntPtr.Zero) ||
                (getDefaultETH0StaticIPDHCPServerNetworkConfigPtr == IntPtr.Zero) ||
                (createETH0StaticIPDHCPServerNetworkConfigPtr == IntPtr.Zero) ||
                (getDefaultETH0DHCPClientNetworkConfigPtr == IntPtr.Zero) ||
                (createETH0DHCPClientNetworkConfigPtr == IntPtr.Zero) ||
                (supportedChannelsWLAN0AccessPointHost2_4GHzPtr == IntPtr.Zero) ||
                (getDefaultWLAN0AccessPointHost2_4GHzStaticIPDHCPServerNetworkConfigPtr == IntPtr.Zero) ||
                (createWLAN0AccessPointHost2_4GHzStaticIPDHCPServerNetworkConfigPtr == IntPtr.Zero) ||
                (supportedChannelsWLAN0AccessPointHost5GHzPtr == IntPtr.Zero) ||
                (getDefaultWLAN0AccessPointHost5GHzStaticIPDHCPServerNetworkConfigPtr == IntPtr.Zero) ||
                (createWLAN0AccessPointHost5GHzStaticIPDHCPServerNetworkConfigPtr == IntPtr.Zero) ||
                (getDefaultWLAN0AccessPointClientStaticIPNetworkConfigPtr == IntPtr.Zero) ||
                (createWLAN0AccessPointClientStaticIPNetworkConfigPtr == IntPtr.Zero) ||
                (getDefaultWLAN0AccessPointClientDHCPClientNetworkConfigPtr == IntPtr.Zero) ||
                (createWLAN0AccessPointClientDHCPClientNetworkConfigPtr == IntPtr.Zero))
            {
                // Worked case: a library that has all 11 first-group exports but lacks
                // createETH0StaticIPNetworkConfig reaches this point with 11 resolved addresses
                // that are simply thrown away. No delegate field has been written yet, so static
                // state from before the call is unchanged.
                UnsafeNativeMethods.FreeLibrary(dllPointer);
                dllPointer = IntPtr.Zero;
                return false;
            }
            // Third group: five exports sharing 'MorphTrajectory' in their names. The check below
            // requires both the create and the destroy entry, so a library cannot be accepted with
            // only one side of that pair.
            IntPtr createMorphTrajectoryPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "createMorphTrajectory");
            IntPtr destroyMorphTrajectoryPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "destroyMorphTrajectory");
            IntPtr morphTrajectoryClearPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "morphTrajectoryClear");
            IntPtr morphTrajectorySetPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "morphTrajectorySet");
            IntPtr morphTrajectoryGetCurrentPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "morphTrajectoryGetCurrent");

            // Five-way test. The order of the operands does not matter: || stops at the first
            // zero, and every branch leads to the same cleanup.
            if ((createMorphTrajectoryPtr == IntPtr.Zero) ||
                (destroyMorphTrajectoryPtr == IntPtr.Zero) ||
                (morphTrajectoryClearPtr == IntPtr.Zero) ||
                (morphTrajectorySetPtr == IntPtr.Zero) ||
                (morphTrajectoryGetCurrentPtr == IntPtr.Zero))
            {
                // The locals holding addresses from the first three groups go out of scope here
                // and are never turned into delegates.
                UnsafeNativeMethods.FreeLibrary(dllPointer);
                dllPointer = IntPtr.Zero;
                return false;
            }
            // Fourth group: nine exports whose names mention CamParams, camera modes and
            // getSportProjectionPoints. As with the trajectory pair, newCamParams and
            // destroyCamParams must both be present for loading to go on.
            IntPtr newCamParamsPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "newCamParams");
            IntPtr destroyCamParamsPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "destroyCamParams");
            IntPtr findCameraModeFromCameraConfigPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "findCameraModeFromCameraConfig");
            IntPtr initCamParamsFromCameraParametersWithCameraModePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "initCamParamsFromCameraParametersWithCameraMode");
            IntPtr initCamParamsFromCameraParametersWithoutCameraModePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "initCamParamsFromCameraParametersWithoutCameraMode");
            IntPtr initCamParamsFromAntennaSensorPositionOrientationPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "initCamParamsFromAntennaSensorPositionOrientation");
            IntPtr initCamParamsWithValuesPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "initCamParamsWithValues");
            IntPtr getCamParamsValuesPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "getCamParamsValues");
            IntPtr getSportProjectionPointsPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "getSportProjectionPoints");

            // Nine checks. Any zero stops the load before the fifth group's names are looked up.
            if ((newCamParamsPtr == IntPtr.Zero) ||
                (destroyCamParamsPtr == IntPtr.Zero) ||
                (findCameraModeFromCameraConfigPtr == IntPtr.Zero) ||
                (initCamParamsFromCameraParametersWithCameraModePtr == IntPtr.Zero) ||
                (initCamParamsFromCameraParametersWithoutCameraModePtr == IntPtr.Zero) ||
                (initCamParamsFromAntennaSensorPositionOrientationPtr == IntPtr.Zero) ||
                (initCamParamsWithValuesPtr == IntPtr.Zero) ||
                (getCamParamsValuesPtr == IntPtr.Zero) ||
                (getSportProjectionPointsPtr == IntPtr.Zero))
            {
                // Reaching here means the 32 addresses of the first three groups (11 + 16 + 5) all
                // resolved and at least one of the nine in this group did not. All of them are
                // dropped along with the handle.
                UnsafeNativeMethods.FreeLibrary(dllPointer);
                dllPointer = IntPtr.Zero;
                return false;
            }
            // Fifth group: six exports, namely testCallbacks, sportType and four serial-port
            // entries for find, count, name and open. All four serial-port entries are required,
            // so a library that offers finding devices without opening a connection, or the
            // reverse, is rejected.
            IntPtr testCallbacksPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "testCallbacks");
            IntPtr sportTypePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "sportType");
            IntPtr findSerialPortDevicesPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "findSerialPortDevices");
            IntPtr getSerialPortDeviceCountPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "getSerialPortDeviceCount");
            IntPtr getSerialPortDeviceNamePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "getSerialPortDeviceName");
            IntPtr openSerialPortConnectionPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "openSerialPortConnection");

            // Six checks, matching the six lookups above one for one. Adding an export to a group
            // needs both a lookup and a matching clause here. Otherwise a missing symbol would
            // reach GetDelegateForFunctionPointer below as IntPtr.Zero, which throws
            // ArgumentNullException while the library stays loaded and Loaded stays false.
            if ((testCallbacksPtr == IntPtr.Zero) ||
                (sportTypePtr == IntPtr.Zero) ||
                (findSerialPortDevicesPtr == IntPtr.Zero) ||
                (getSerialPortDeviceCountPtr == IntPtr.Zero) ||
                (getSerialPortDeviceNamePtr == IntPtr.Zero) ||
                (openSerialPortConnectionPtr == IntPtr.Zero))
            {
                // A failure here comes after exactly 47 GetProcAddress calls have run (11 + 16 + 5
                // + 9 + 6), since every lookup in a group runs before that group is checked.
                UnsafeNativeMethods.FreeLibrary(dllPointer);
                dllPointer = IntPtr.Zero;
                return false;
            }
            // Sixth group: six TCP device exports. They are laid out like the serial-port set,
            // with separate host and port getters added, and all six are mandatory.
            IntPtr findTCPDevicesPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "findTCPDevices");
            IntPtr getTCPDeviceCountPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "getTCPDeviceCount");
            IntPtr getTCPDeviceNamePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "getTCPDeviceName");
            IntPtr getTCPDeviceHostPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "getTCPDeviceHost");
            IntPtr getTCPDevicePortPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "getTCPDevicePort");
            IntPtr openTCPConnectionPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "openTCPConnection");

            // Any zero among the six TCP addresses rejects the library. The serial-port group
            // having passed does not help, since there is no partial success.
            if ((findTCPDevicesPtr == IntPtr.Zero) ||
                (getTCPDeviceCountPtr == IntPtr.Zero) ||
                (getTCPDeviceNamePtr == IntPtr.Zero) ||
                (getTCPDeviceHostPtr == IntPtr.Zero) ||
                (getTCPDevicePortPtr == IntPtr.Zero) ||
                (openTCPConnectionPtr == IntPtr.Zero))
            {
                // At this point 53 lookups have run. The resolved addresses are discarded with the
                // handle, and the delegate fields keep whatever they held before this call.
                UnsafeNativeMethods.FreeLibrary(dllPointer);
                dllPointer = IntPtr.Zero;
                return false;
            }
            // Seventh group: 15 exports, namely closeConnection plus status queries such as
            // ioStatus, active, leveling, dspTemperature and the battery readings. They are
            // resolved in the same order in which they are checked and later bound.
            IntPtr closeConnectionPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "closeConnection");
            IntPtr ioStatusPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "ioStatus");
            IntPtr activePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "active");
            IntPtr avrConnectedPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "avrConnected");
            IntPtr dspPowerOffPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "dspPowerOff");
            IntPtr levelingPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "leveling");
            IntPtr dspConnectedPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "dspConnected");
            IntPtr dspArmingPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "dspArming");
            IntPtr dspArmedPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "dspArmed");
            IntPtr dspTrackingPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "dspTracking");
            IntPtr dspTemperaturePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "dspTemperature");
            IntPtr powerSaveModePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "powerSaveMode");
            IntPtr batteryExternalPowerConnectedPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "batteryExternalPowerConnected");
            IntPtr batteryChargingPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "batteryCharging");
            IntPtr batteryPercentageLevelPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "batteryPercentageLevel");

            // Fifteen checks; the first zero found skips the rest.
            if ((closeConnectionPtr == IntPtr.Zero) ||
                (ioStatusPtr == IntPtr.Zero) ||
                (activePtr == IntPtr.Zero) ||
                (avrConnectedPtr == IntPtr.Zero) ||
                (dspPowerOffPtr == IntPtr.Zero) ||
                (levelingPtr == IntPtr.Zero) ||
                (dspConnectedPtr == IntPtr.Zero) ||
                (dspArmingPtr == IntPtr.Zero) ||
                (dspArmedPtr == IntPtr.Zero) ||
                (dspTrackingPtr == IntPtr.Zero) ||
                (dspTemperaturePtr == IntPtr.Zero) ||
                (powerSaveModePtr == IntPtr.Zero) ||
                (batteryExternalPowerConnectedPtr == IntPtr.Zero) ||
                (batteryChargingPtr == IntPtr.Zero) ||
                (batteryPercentageLevelPtr == IntPtr.Zero))
            {

                // The cleanup matches every other rejection, so each false return after a
                // successful LoadLibrary gives back the reference this call took.
                UnsafeNativeMethods.FreeLibrary(dllPointer);
                dllPointer = IntPtr.Zero;
                return false;
            }
            // Eighth group: 28 exports. They include setter and getter pairs such as
            // setShouldPowerOffOnClose with shouldPowerOffOnClose and setTargetTilt with
            // targetTilt, plus firmware, identity, tilt, roll and camera-parameter queries. Each
            // setter is required together with its getter.
            IntPtr avrInBootmanPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "avrInBootman");
            IntPtr avrFirmwareVersionPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "avrFirmwareVersion");
            IntPtr avrHardwareApplicationIDPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "avrHardwareApplicationID");
            IntPtr hasSerialNumberPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "hasSerialNumber");
            IntPtr serialNumberPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "serialNumber");
            IntPtr canSelfLevelPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "canSelfLevel");
            IntPtr canSleepPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "canSleep");
            IntPtr canForceBatteryChargePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "canForceBatteryCharge");
            IntPtr setShouldPowerOffOnClosePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "setShouldPowerOffOnClose");
            IntPtr shouldPowerOffOnClosePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "shouldPowerOffOnClose");
            IntPtr setTargetTiltPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "setTargetTilt");
            IntPtr targetTiltPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "targetTilt");
            IntPtr relevelPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "relevel");
            IntPtr dspInBootmanPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "dspInBootman");
            IntPtr dspFirmwareVersionPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "dspFirmwareVersion");
            IntPtr dspBootmanVersionPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "dspBootmanVersion");
            IntPtr dspHardwareIDPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "dspHardwareID");
            IntPtr dspSensorModelPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "dspSensorModel");
            IntPtr dspSensorApplicationPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "dspSensorApplication");
            IntPtr dspFirmwareApplicationPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "dspFirmwareApplication");
            IntPtr dspFullAppIDPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "dspFullAppID");
            IntPtr dspDemoUnitPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "dspDemoUnit");
            IntPtr tiltPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "tilt");
            IntPtr rollPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "roll");
            IntPtr hasCameraParametersPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "hasCameraParameters");
            IntPtr cameraParametersPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "cameraParameters");
            IntPtr hasCameraModesPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "hasCameraModes");
            IntPtr cameraModesPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "cameraModes");

            // 28 checks in the same order as the lookups. Keeping the two lists in step makes it
            // easy to confirm that no name was dropped from the test.
            if ((avrInBootmanPtr == IntPtr.Zero) ||
                (avrFirmwareVersionPtr == IntPtr.Zero) ||
                (avrHardwareApplicationIDPtr == IntPtr.Zero) ||
                (hasSerialNumberPtr == IntPtr.Zero) ||
                (serialNumberPtr == IntPtr.Zero) ||
                (canSelfLevelPtr == IntPtr.Zero) ||
                (canSleepPtr == IntPtr.Zero) ||
                (canForceBatteryChargePtr == IntPtr.Zero) ||
                (setShouldPowerOffOnClosePtr == IntPtr.Zero) ||
                (shouldPowerOffOnClosePtr == IntPtr.Zero) ||
                (setTargetTiltPtr == IntPtr.Zero) ||
                (targetTiltPtr == IntPtr.Zero) ||
                (relevelPtr == IntPtr.Zero) ||
                (dspInBootmanPtr == IntPtr.Zero) ||
                (dspFirmwareVersionPtr == IntPtr.Zero) ||
                (dspBootmanVersionPtr == IntPtr.Zero) ||
                (dspHardwareIDPtr == IntPtr.Zero) ||
                (dspSensorModelPtr == IntPtr.Zero) ||
                (dspSensorApplicationPtr == IntPtr.Zero) ||
                (dspFirmwareApplicationPtr == IntPtr.Zero) ||
                (dspFullAppIDPtr == IntPtr.Zero) ||
                (dspDemoUnitPtr == IntPtr.Zero) ||
                (tiltPtr == IntPtr.Zero) ||
                (rollPtr == IntPtr.Zero) ||
                (hasCameraParametersPtr == IntPtr.Zero) ||
                (cameraParametersPtr == IntPtr.Zero) ||
                (hasCameraModesPtr == IntPtr.Zero) ||
                (cameraModesPtr == IntPtr.Zero))
            {

                // By now 96 lookups have run (11 + 16 + 5 + 9 + 6 + 6 + 15 + 28). A single zero
                // among this group's 28 still rejects the whole library.
                UnsafeNativeMethods.FreeLibrary(dllPointer);
                dllPointer = IntPtr.Zero;
                return false;
            }
            // Ninth and largest group: 48 exports. They cover setter and getter pairs (target
            // power-save mode, single-shot mode, target armed, reprocess,
            // should-download-sample-FTP), listener discovery start and stop,
            // setLicenseCompanyNameKey, fakeTrigger and disarm. They also cover camera and
            // image-processor queries, sensor activation, camera and network config queries, and
            // WLAN0 scan results.
            IntPtr setTargetPowerSaveModePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "setTargetPowerSaveMode");
            IntPtr targetPowerSaveModePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "targetPowerSaveMode");
            IntPtr setSingleShotModePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "setSingleShotMode");
            IntPtr singleShotModePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "singleShotMode");
            IntPtr setTargetArmedPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "setTargetArmed");
            IntPtr targetArmedPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "targetArmed");
            IntPtr setReprocessPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "setReprocess");
            IntPtr reprocessPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "reprocess");
            IntPtr setShouldDownloadSampleFTPPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "setShouldDownloadSampleFTP");
            IntPtr shouldDownloadSampleFTPPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "shouldDownloadSampleFTP");
            IntPtr startListenerDiscoveryPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "startListenerDiscovery");
            IntPtr stopListenerDiscoveryPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "stopListenerDiscovery");
            IntPtr setLicenseCompanyNameKeyPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "setLicenseCompanyNameKey");
            IntPtr fakeTriggerPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "fakeTrigger");
            IntPtr disarmPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "disarm");
            IntPtr hasStreamingCameraPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "hasStreamingCamera");
            IntPtr hasUSBCameraPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "hasUSBCamera");
            IntPtr supportsImageProcessorPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "supportsImageProcessor");
            IntPtr imageProcessorRunningPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "imageProcessorRunning");
            IntPtr startImageProcessorPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "startImageProcessor");
            IntPtr stopImageProcessorPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "stopImageProcessor");
            IntPtr supportsSensorActivationPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "supportsSensorActivation");
            IntPtr sensorActivationDataValidPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "sensorActivationDataValid");
            IntPtr sensorActivationIsBlackListedPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "sensorActivationIsBlackListed");
            IntPtr writeSensorActivationPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "writeSensorActivation");
            IntPtr sensorActivationStringPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "sensorActivationString");
            IntPtr streamingCameraRunningPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "streamingCameraRunning");
            IntPtr streamingCameraSupportsDynamicBrightnessPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "streamingCameraSupportsDynamicBrightness");
            IntPtr setStreamingCameraDynamicBrightnessPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "setStreamingCameraDynamicBrightness");
            IntPtr cameraSupportsFusionModesPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "cameraSupportsFusionModes");
            IntPtr supportsFusionUpgradePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "supportsFusionUpgrade");
            IntPtr getFusionUpgradeFilenamePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "getFusionUpgradeFilename");
            IntPtr fusionCameraRunningPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "fusionCameraRunning");
            IntPtr hasCameraConfigPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "hasCameraConfig");
            IntPtr getCameraConfigPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "getCameraConfig");
            IntPtr hasETH0NetworkConfigPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "hasETH0NetworkConfig");
            IntPtr eth0NetworkConfigPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "eth0NetworkConfig");
            IntPtr hasWLAN0NetworkConfigPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "hasWLAN0NetworkConfig");
            IntPtr wlan0NetworkConfigPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "wlan0NetworkConfig");
            IntPtr wlan0Supports5GHzPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "wlan0Supports5GHz");
            IntPtr wlan0Support5GHzChannelsPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "wlan0Support5GHzChannels");
            IntPtr wlan0Support5GHzChannelsExtendedRangePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "wlan0Support5GHzChannelsExtendedRange");
            IntPtr wlan0SupportsWifiScanningPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "wlan0SupportsWifiScanning");
            IntPtr wlan0WifiScanResultsCountPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "wlan0WifiScanResultsCount");
            IntPtr wlan0WifiScanResultsSSIDPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "wlan0WifiScanResultsSSID");
            IntPtr wlan0WifiScanResultsFrequencyPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "wlan0WifiScanResultsFrequency");
            IntPtr wlan0WifiScanResultsChannelPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "wlan0WifiScanResultsChannel");
            IntPtr wlan0WifiScanResultsSignalPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "wlan0WifiScanResultsSignal");

            // 48 checks. The WLAN0 scan-result exports (count, SSID, frequency, channel, signal)
            // are all required together, so none of them can be missing once loading succeeds.
            if ((setTargetPowerSaveModePtr == IntPtr.Zero) ||
                (targetPowerSaveModePtr == IntPtr.Zero) ||
                (setSingleShotModePtr == IntPtr.Zero) ||
                (singleShotModePtr == IntPtr.Zero) ||
                (setTargetArmedPtr == IntPtr.Zero) ||
                (targetArmedPtr == IntPtr.Zero) ||
                (setReprocessPtr == IntPtr.Zero) ||
                (reprocessPtr == IntPtr.Zero) ||
                (setShouldDownloadSampleFTPPtr == IntPtr.Zero) ||
                (shouldDownloadSampleFTPPtr == IntPtr.Zero) ||
                (startListenerDiscoveryPtr == IntPtr.Zero) ||
                (stopListenerDiscoveryPtr == IntPtr.Zero) ||
                (setLicenseCompanyNameKeyPtr == IntPtr.Zero) ||
                (fakeTriggerPtr == IntPtr.Zero) ||
                (disarmPtr == IntPtr.Zero) ||
                (hasStreamingCameraPtr == IntPtr.Zero) ||
                (hasUSBCameraPtr == IntPtr.Zero) ||
                (supportsImageProcessorPtr == IntPtr.Zero) ||
                (imageProcessorRunningPtr == IntPtr.Zero) ||
                (startImageProcessorPtr == IntPtr.Zero) ||
                (stopImageProcessorPtr == IntPtr.Zero) ||
                (supportsSensorActivationPtr == IntPtr.Zero) ||
                (sensorActivationDataValidPtr == IntPtr.Zero) ||
                (sensorActivationIsBlackListedPtr == IntPtr.Zero) ||
                (writeSensorActivationPtr == IntPtr.Zero) ||
                (sensorActivationStringPtr == IntPtr.Zero) ||
                (streamingCameraRunningPtr == IntPtr.Zero) ||
                (streamingCameraSupportsDynamicBrightnessPtr == IntPtr.Zero) ||
                (setStreamingCameraDynamicBrightnessPtr == IntPtr.Zero) ||
                (cameraSupportsFusionModesPtr == IntPtr.Zero) ||
                (supportsFusionUpgradePtr == IntPtr.Zero) ||
                (getFusionUpgradeFilenamePtr == IntPtr.Zero) ||
                (fusionCameraRunningPtr == IntPtr.Zero) ||
                (hasCameraConfigPtr == IntPtr.Zero) ||
                (getCameraConfigPtr == IntPtr.Zero) ||
                (hasETH0NetworkConfigPtr == IntPtr.Zero) ||
                (eth0NetworkConfigPtr == IntPtr.Zero) ||
                (hasWLAN0NetworkConfigPtr == IntPtr.Zero) ||
                (wlan0NetworkConfigPtr == IntPtr.Zero) ||
                (wlan0Supports5GHzPtr == IntPtr.Zero) ||
                (wlan0Support5GHzChannelsPtr == IntPtr.Zero) ||
                (wlan0Support5GHzChannelsExtendedRangePtr == IntPtr.Zero) ||
                (wlan0SupportsWifiScanningPtr == IntPtr.Zero) ||
                (wlan0WifiScanResultsCountPtr == IntPtr.Zero) ||
                (wlan0WifiScanResultsSSIDPtr == IntPtr.Zero) ||
                (wlan0WifiScanResultsFrequencyPtr == IntPtr.Zero) ||
                (wlan0WifiScanResultsChannelPtr == IntPtr.Zero) ||
                (wlan0WifiScanResultsSignalPtr == IntPtr.Zero))
            {

                // A rejection here comes after 144 lookups. All of those addresses become invalid
                // once FreeLibrary unloads the module, so none of them may be kept.
                UnsafeNativeMethods.FreeLibrary(dllPointer);
                dllPointer = IntPtr.Zero;
                return false;
            }
            // Tenth group: 20 exports covering camera start and stop, setting the camera and
            // network configs, PRC and log file locations, sample download and upload,
            // setAbortFlag, and firmware package handling. Setter and getter pairs such as
            // setFirmwareLocation with firmwareLocation are required together.
            IntPtr startCameraPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "startCamera");
            IntPtr stopCameraPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "stopCamera");
            IntPtr setCameraConfigPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "setCameraConfig");
            IntPtr setETH0NetworkConfigPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "setETH0NetworkConfig");
            IntPtr setWLAN0NetworkConfigPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "setWLAN0NetworkConfig");
            IntPtr applyNetworkConfigAndResetPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "applyNetworkConfigAndReset");
            IntPtr setPRCFileLocationPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "setPRCFileLocation");
            IntPtr prcFileLocationPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "prcFileLocation");
            IntPtr setLogFileLocationPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "setLogFileLocation");
            IntPtr logFileLocationPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "logFileLocation");
            IntPtr downloadSamplePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "downloadSample");
            IntPtr setAbortFlagPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "setAbortFlag");
            IntPtr setFirmwareLocationPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "setFirmwareLocation");
            IntPtr firmwareLocationPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "firmwareLocation");
            IntPtr firmwarePackageVersionPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "firmwarePackageVersion");
            IntPtr checkForPackageUpdatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "checkForPackageUpdate");
            IntPtr downloadFirmwarePackagePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "downloadFirmwarePackage");
            IntPtr checkFirmwareUpdateAvailablePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "checkFirmwareUpdateAvailable");
            IntPtr writeFirmwarePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "writeFirmware");
            IntPtr uploadSampleFilePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "uploadSampleFile");

            // Twenty checks. A library that lacks only uploadSampleFile fails here even though 163
            // of the 164 lookups so far succeeded.
            if ((startCameraPtr == IntPtr.Zero) ||
                (stopCameraPtr == IntPtr.Zero) ||
                (setCameraConfigPtr == IntPtr.Zero) ||
                (setETH0NetworkConfigPtr == IntPtr.Zero) ||
                (setWLAN0NetworkConfigPtr == IntPtr.Zero) ||
                (applyNetworkConfigAndResetPtr == IntPtr.Zero) ||
                (setPRCFileLocationPtr == IntPtr.Zero) ||
                (prcFileLocationPtr == IntPtr.Zero) ||
                (setLogFileLocationPtr == IntPtr.Zero) ||
                (logFileLocationPtr == IntPtr.Zero) ||
                (downloadSamplePtr == IntPtr.Zero) ||
                (setAbortFlagPtr == IntPtr.Zero) ||
                (setFirmwareLocationPtr == IntPtr.Zero) ||
                (firmwareLocationPtr == IntPtr.Zero) ||
                (firmwarePackageVersionPtr == IntPtr.Zero) ||
                (checkForPackageUpdatePtr == IntPtr.Zero) ||
                (downloadFirmwarePackagePtr == IntPtr.Zero) ||
                (checkFirmwareUpdateAvailablePtr == IntPtr.Zero) ||
                (writeFirmwarePtr == IntPtr.Zero) ||
                (uploadSampleFilePtr == IntPtr.Zero))
            {

                // dllPointer is zeroed after the free, so the caller sees the same IntPtr.Zero it
                // would get if LoadLibrary itself had failed.
                UnsafeNativeMethods.FreeLibrary(dllPointer);
                dllPointer = IntPtr.Zero;
                return false;
            }
            // Eleventh group: six exports with the 'zipFunc_' prefix. The native names keep the
            // underscore after zipFunc, the C# fields drop it (_zipFuncAddFileFunc), and the
            // delegate types keep it (ZipFunc_AddFileDelegate).
            IntPtr zipFuncClearFileListPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "zipFunc_ClearFileList");
            IntPtr zipFuncAddFilePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "zipFunc_AddFile");
            IntPtr zipFuncCreateZipFilePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "zipFunc_CreateZipFile");
            IntPtr zipFuncCreateZipFileWithPasswordPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "zipFunc_CreateZipFileWithPassword");
            IntPtr zipFuncExtractZipFilePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "zipFunc_ExtractZipFile");
            IntPtr zipFuncExtractZipFileWithPasswordPtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "zipFunc_ExtractZipFileWithPassword");

            // Six checks. The password and non-password variants of both create and extract are
            // required, so a library offering only one variant is rejected.
            if ((zipFuncClearFileListPtr == IntPtr.Zero) ||
                (zipFuncAddFilePtr == IntPtr.Zero) ||
                (zipFuncCreateZipFilePtr == IntPtr.Zero) ||
                (zipFuncCreateZipFileWithPasswordPtr == IntPtr.Zero) ||
                (zipFuncExtractZipFilePtr == IntPtr.Zero) ||
                (zipFuncExtractZipFileWithPasswordPtr == IntPtr.Zero))
            {

                // A failure here means 170 lookups ran; they are all discarded with the handle.
                UnsafeNativeMethods.FreeLibrary(dllPointer);
                dllPointer = IntPtr.Zero;
                return false;
            }
            // Twelfth group: 36 exports whose names start with a capital 'SetOn', unlike the
            // lower-case names above. GetProcAddress is case-sensitive, so the capital must stay.
            // Resolving and binding these entry points here calls none of them, so no callback is
            // registered by this method.
            IntPtr setOnRadarDeviceDiscoveryStartedDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarDeviceDiscoveryStartedDelegate");
            IntPtr setOnRadarDeviceDiscoveredDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarDeviceDiscoveredDelegate");
            IntPtr setOnRadarDeviceDiscoveryFinishedDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarDeviceDiscoveryFinishedDelegate");
            IntPtr setOnRadarOperatorStatusChangedDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarOperatorStatusChangedDelegate");
            IntPtr setOnRadarNotifyResetConnectionDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarNotifyResetConnectionDelegate");
            IntPtr setOnRadarNotifyRearLegNotOpenDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarNotifyRearLegNotOpenDelegate");
            IntPtr setOnRadarNotifyHardwareInitializationFailDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarNotifyHardwareInitializationFailDelegate");
            IntPtr setOnRadarNotifyFirmwareIsEvaluationVersionDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarNotifyFirmwareIsEvaluationVersionDelegate");
            IntPtr setOnRadarDidSynchronizeAVRDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarDidSynchronizeAVRDelegate");
            IntPtr setOnRadarDidSynchronizeDSPDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarDidSynchronizeDSPDelegate");
            IntPtr setOnRadarDidSynchronizePiDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarDidSynchronizePiDelegate");
            IntPtr setOnRadarNotSupportedDSPFirmwareApplicationDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarNotSupportedDSPFirmwareApplicationDelegate");
            IntPtr setOnRadarNotSupportedDSPSensorModelDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarNotSupportedDSPSensorModelDelegate");
            IntPtr setOnRadarNotSupportedLicenseKeyDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarNotSupportedLicenseKeyDelegate");
            IntPtr setOnRadarStatusChangedDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarStatusChangedDelegate");
            IntPtr setOnRadarTiltRollStatusChangedDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarTiltRollStatusChangedDelegate");
            IntPtr setOnRadarBatteryStatusChangedDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarBatteryStatusChangedDelegate");
            IntPtr setOnRadarPeripheralStatusChangedDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarPeripheralStatusChangedDelegate");
            IntPtr setOnRadarTextMessageDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarTextMessageDelegate");
            IntPtr setOnRadarBeginTrackingDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarBeginTrackingDelegate");
            IntPtr setOnRadarCameraImagesAvailableDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarCameraImagesAvailableDelegate");
            IntPtr setOnRadarPRCFileCreatedDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarPRCFileCreatedDelegate");
            IntPtr setOnRadarLogFileCreatedDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarLogFileCreatedDelegate");
            IntPtr setOnRadarSampleFileDownloadAvailableDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarSampleFileDownloadAvailableDelegate");
            IntPtr setOnRadarSampleFileDownloadProgressDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarSampleFileDownloadProgressDelegate");
            IntPtr setOnRadarSampleFileDownloadCompleteDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarSampleFileDownloadCompleteDelegate");
            IntPtr setOnRadarSampleFileUploadProgressDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarSampleFileUploadProgressDelegate");
            IntPtr setOnRadarSampleFileUploadCompleteDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarSampleFileUploadCompleteDelegate");
            IntPtr setOnRadarWriteFirmwareProgressDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarWriteFirmwareProgressDelegate");
            IntPtr setOnRadarWriteFirmwareCompleteDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarWriteFirmwareCompleteDelegate");
            IntPtr setOnRadarFirmwarePackageUpdateAvailableDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarFirmwarePackageUpdateAvailableDelegate");
            IntPtr setOnRadarFirmwarePackageDownloadProgressDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarFirmwarePackageDownloadProgressDelegate");
            IntPtr setOnRadarFirmwarePackageDownloadCompleteDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarFirmwarePackageDownloadCompleteDelegate");
            IntPtr setOnRadarFirmwareUpdateAvailableDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarFirmwareUpdateAvailableDelegate");
            IntPtr setOnRadarIsBlackListedDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarIsBlackListedDelegate");
            IntPtr setOnRadarSensorActivationWriteCompletedDelegatePtr = UnsafeNativeMethods.GetProcAddress(dllPointer, "SetOnRadarSensorActivationWriteCompletedDelegate");

            // 36 checks, the last gate before any static state changes. Passing it means all 206
            // lookups returned non-zero addresses.
            if ((setOnRadarDeviceDiscoveryStartedDelegatePtr == IntPtr.Zero) ||
                (setOnRadarDeviceDiscoveredDelegatePtr == IntPtr.Zero) ||
                (setOnRadarDeviceDiscoveryFinishedDelegatePtr == IntPtr.Zero) ||
                (setOnRadarOperatorStatusChangedDelegatePtr == IntPtr.Zero) ||
                (setOnRadarNotifyResetConnectionDelegatePtr == IntPtr.Zero) ||
                (setOnRadarNotifyRearLegNotOpenDelegatePtr == IntPtr.Zero) ||
                (setOnRadarNotifyHardwareInitializationFailDelegatePtr == IntPtr.Zero) ||
                (setOnRadarNotifyFirmwareIsEvaluationVersionDelegatePtr == IntPtr.Zero) ||
                (setOnRadarDidSynchronizeAVRDelegatePtr == IntPtr.Zero) ||
                (setOnRadarDidSynchronizeDSPDelegatePtr == IntPtr.Zero) ||
                (setOnRadarDidSynchronizePiDelegatePtr == IntPtr.Zero) ||
                (setOnRadarNotSupportedDSPFirmwareApplicationDelegatePtr == IntPtr.Zero) ||
                (setOnRadarNotSupportedDSPSensorModelDelegatePtr == IntPtr.Zero) ||
                (setOnRadarNotSupportedLicenseKeyDelegatePtr == IntPtr.Zero) ||
                (setOnRadarStatusChangedDelegatePtr == IntPtr.Zero) ||
                (setOnRadarTiltRollStatusChangedDelegatePtr == IntPtr.Zero) ||
                (setOnRadarBatteryStatusChangedDelegatePtr == IntPtr.Zero) ||
                (setOnRadarPeripheralStatusChangedDelegatePtr == IntPtr.Zero) ||
                (setOnRadarTextMessageDelegatePtr == IntPtr.Zero) ||
                (setOnRadarBeginTrackingDelegatePtr == IntPtr.Zero) ||
                (setOnRadarCameraImagesAvailableDelegatePtr == IntPtr.Zero) ||
                (setOnRadarPRCFileCreatedDelegatePtr == IntPtr.Zero) ||
                (setOnRadarLogFileCreatedDelegatePtr == IntPtr.Zero) ||
                (setOnRadarSampleFileDownloadAvailableDelegatePtr == IntPtr.Zero) ||
                (setOnRadarSampleFileDownloadProgressDelegatePtr == IntPtr.Zero) ||
                (setOnRadarSampleFileDownloadCompleteDelegatePtr == IntPtr.Zero) ||
                (setOnRadarSampleFileUploadProgressDelegatePtr == IntPtr.Zero) ||
                (setOnRadarSampleFileUploadCompleteDelegatePtr == IntPtr.Zero) ||
                (setOnRadarWriteFirmwareProgressDelegatePtr == IntPtr.Zero) ||
                (setOnRadarWriteFirmwareCompleteDelegatePtr == IntPtr.Zero) ||
                (setOnRadarFirmwarePackageUpdateAvailableDelegatePtr == IntPtr.Zero) ||
                (setOnRadarFirmwarePackageDownloadProgressDelegatePtr == IntPtr.Zero) ||
                (setOnRadarFirmwarePackageDownloadCompleteDelegatePtr == IntPtr.Zero) ||
                (setOnRadarFirmwareUpdateAvailableDelegatePtr == IntPtr.Zero) ||
                (setOnRadarIsBlackListedDelegatePtr == IntPtr.Zero) ||
                (setOnRadarSensorActivationWriteCompletedDelegatePtr == IntPtr.Zero))
            {

                // Last rejection path. No field or flag has been written yet, so returning false
                // here leaves the class as it was before the call. The one exception is the DLL
                // directory set at the start, which stays in effect.
                UnsafeNativeMethods.FreeLibrary(dllPointer);
                dllPointer = IntPtr.Zero;
                return false;
            }

            // From here on no check can fail, because every address is known to be non-zero.
            // GetDelegateForFunctionPointer wraps each address in a managed delegate of the given
            // type. That type's parameters and calling convention must match the native export,
            // because a mismatch is not detected here and shows only when the delegate is invoked.
            _causeAccessViolationFunc = Marshal.GetDelegateForFunctionPointer<CauseAccessViolationDelegate>(causeAccessViolationPtr);
            // Bindings follow the same group order as the lookups. A new export therefore goes in
            // the matching position in three places: the lookup, the zero check and this binding
            // list.
            _getCoreApplicationReferenceFunc = Marshal.GetDelegateForFunctionPointer<GetCoreApplicationReferenceDelegate>(getCoreApplicationReferencePtr);
            _setBypassNetworkProxyFunc = Marshal.GetDelegateForFunctionPointer<SetBypassNetworkProxyDelegate>(setBypassNetworkProxyPtr);
            _getCalibrationCameraConfigurationFunc = Marshal.GetDelegateForFunctionPointer<GetCalibrationCameraConfigurationDelegate>(getCalibrationCameraConfigurationPtr);
            _getCalibrationStillCameraConfigurationFunc = Marshal.GetDelegateForFunctionPointer<GetCalibrationStillCameraConfigurationDelegate>(getCalibrationStillCameraConfigurationPtr);
            _getStandardCameraConfigurationFunc = Marshal.GetDelegateForFunctionPointer<GetStandardCameraConfigurationDelegate>(getStandardCameraConfigurationPtr);
            _dspFirmwareApplicationStringFunc = Marshal.GetDelegateForFunctionPointer<DspFirmwareApplicationStringDelegate>(dspFirmwareApplicationStringPtr);
            _dspSensorModelStringFunc = Marshal.GetDelegateForFunctionPointer<DspSensorModelStringDelegate>(dspSensorModelStringPtr);
            _dspSensorModelCrmPrefixFunc = Marshal.GetDelegateForFunctionPointer<DspSensorModelCrmPrefixDelegate>(dspSensorModelCRMPrefixPtr);
            _dspShortSensorModelStringFunc = Marshal.GetDelegateForFunctionPointer<DspShortSensorModelStringDelegate>(dspShortSensorModelStringPtr);
            _dspSensorModelSupportsSensorActivationFunc = Marshal.GetDelegateForFunctionPointer<DspSensorModelSupportsSensorActivationDelegate>(dspSensorModelSupportsSensorActivationPtr);
            // Field and delegate type names recase the acronyms ('Eth0', 'Ip', 'Dhcp'), while the
            // pointer locals keep the export spelling. Only the string literal passed to
            // GetProcAddress has to match the native symbol.
            _getDefaultEth0StaticIpNetworkConfigFunc = Marshal.GetDelegateForFunctionPointer<GetDefaultEth0StaticIpNetworkConfigDelegate>(getDefaultETH0StaticIPNetworkConfigPtr);
            _createEth0StaticIpNetworkConfigFunc = Marshal.GetDelegateForFunctionPointer<CreateEth0StaticIpNetworkConfigDelegate>(createETH0StaticIPNetworkConfigPtr);
            _getDefaultEth0StaticIpdhcpServerNetworkConfigFunc = Marshal.GetDelegateForFunctionPointer<GetDefaultEth0StaticIpdhcpServerNetworkConfigDelegate>(getDefaultETH0StaticIPDHCPServerNetworkConfigPtr);
            _createEth0StaticIpdhcpServerNetworkConfigFunc = Marshal.GetDelegateForFunctionPointer<CreateEth0StaticIpdhcpServerNetworkConfigDelegate>(createETH0StaticIPDHCPServerNetworkConfigPtr);
            _getDefaultEth0DhcpClientNetworkConfigFunc = Marshal.GetDelegateForFunctionPointer<GetDefaultEth0DhcpClientNetworkConfigDelegate>(getDefaultETH0DHCPClientNetworkConfigPtr);
            _createEth0DhcpClientNetworkConfigFunc = Marshal.GetDelegateForFunctionPointer<CreateEth0DhcpClientNetworkConfigDelegate>(createETH0DHCPClientNetworkConfigPtr);
            // Here the '2_4GHz' of the export name becomes '24GHz' in the field name, while the
            // delegate type keeps '2_4GHz'.
            _supportedChannelsWlan0AccessPointHost24GHzFunc = Marshal.GetDelegateForFunctionPointer<SupportedChannelsWlan0AccessPointHost2_4GHzDelegate>(supportedChannelsWLAN0AccessPointHost2_4GHzPtr);
            _getDefaultWlan0AccessPointHost24GHzStaticIpdhcpServerNetworkConfigFunc = Marshal.GetDelegateForFunctionPointer<GetDefaultWlan0AccessPointHost2_4GHzStaticIpdhcpServerNetworkConfigDelegate>(getDefaultWLAN0AccessPointHost2_4GHzStaticIPDHCPServerNetworkConfigPtr);
            _createWlan0AccessPointHost24GHzStaticIpdhcpServerNetworkConfigFunc = Marshal.GetDelegateForFunctionPointer<CreateWlan0AccessPointHost2_4GHzStaticIpdhcpServerNetworkConfigDelegate>(createWLAN0AccessPointHost2_4GHzStaticIPDHCPServerNetworkConfigPtr);
            _supportedChannelsWlan0AccessPointHost5GHzFunc = Marshal.GetDelegateForFunctionPointer<SupportedChannelsWlan0AccessPointHost5GHzDelegate>(supportedChannelsWLAN0AccessPointHost5GHzPtr);
            _getDefaultWlan0AccessPointHost5GHzStaticIpdhcpServerNetworkConfigFunc = Marshal.GetDelegateForFunctionPointer<GetDefaultWlan0AccessPointHost5GHzStaticIpdhcpServerNetworkConfigDelegate>(getDefaultWLAN0AccessPointHost5GHzStaticIPDHCPServerNetworkConfigPtr);
            _createWlan0AccessPointHost5GHzStaticIpdhcpServerNetworkConfigFunc = Marshal.GetDelegateForFunctionPointer<CreateWlan0AccessPointHost5GHzStaticIpdhcpServerNetworkConfigDelegate>(createWLAN0AccessPointHost5GHzStaticIPDHCPServerNetworkConfigPtr);
            _getDefaultWlan0AccessPointClientStaticIpNetworkConfigFunc = Marshal.GetDelegateForFunctionPointer<GetDefaultWlan0AccessPointClientStaticIpNetworkConfigDelegate>(getDefaultWLAN0AccessPointClientStaticIPNetworkConfigPtr);
            _createWlan0AccessPointClientStaticIpNetworkConfigFunc = Marshal.GetDelegateForFunctionPointer<CreateWlan0AccessPointClientStaticIpNetworkConfigDelegate>(createWLAN0AccessPointClientStaticIPNetworkConfigPtr);
            _getDefaultWlan0AccessPointClientDhcpClientNetworkConfigFunc = Marshal.GetDelegateForFunctionPointer<GetDefaultWlan0AccessPointClientDhcpClientNetworkConfigDelegate>(getDefaultWLAN0AccessPointClientDHCPClientNetworkConfigPtr);
            _createWlan0AccessPointClientDhcpClientNetworkConfigFunc = Marshal.GetDelegateForFunctionPointer<CreateWlan0AccessPointClientDhcpClientNetworkConfigDelegate>(createWLAN0AccessPointClientDHCPClientNetworkConfigPtr);
            // The five morph-trajectory delegates are bound together, so the create and destroy
            // fields are always set by the same successful call.
            _createMorphTrajectoryFunc = Marshal.GetDelegateForFunctionPointer<CreateMorphTrajectoryDelegate>(createMorphTrajectoryPtr);
            _destroyMorphTrajectoryFunc = Marshal.GetDelegateForFunctionPointer<DestroyMorphTrajectoryDelegate>(destroyMorphTrajectoryPtr);
            _morphTrajectoryClearFunc = Marshal.GetDelegateForFunctionPointer<MorphTrajectoryClearDelegate>(morphTrajectoryClearPtr);
            _morphTrajectorySetFunc = Marshal.GetDelegateForFunctionPointer<MorphTrajectorySetDelegate>(morphTrajectorySetPtr);
            _morphTrajectoryGetCurrentFunc = Marshal.GetDelegateForFunctionPointer<MorphTrajectoryGetCurrentDelegate>(morphTrajectoryGetCurrentPtr);
            // newCamParams and destroyCamParams are bound in the same pass, matching the
            // requirement in the fourth group's check that both exist.
            _newCamParamsFunc = Marshal.GetDelegateForFunctionPointer<NewCamParamsDelegate>(newCamParamsPtr);
            _destroyCamParamsFunc = Marshal.GetDelegateForFunctionPointer<DestroyCamParamsDelegate>(destroyCamParamsPtr);
            _findCameraModeFromCameraConfigFunc = Marshal.GetDelegateForFunctionPointer<FindCameraModeFromCameraConfigDelegate>(findCameraModeFromCameraConfigPtr);
            _initCamParamsFromCameraParametersWithCameraModeFunc = Marshal.GetDelegateForFunctionPointer<InitCamParamsFromCameraParametersWithCameraModeDelegate>(initCamParamsFromCameraParametersWithCameraModePtr);
            _initCamParamsFromCameraParametersWithoutCameraModeFunc = Marshal.GetDelegateForFunctionPointer<InitCamParamsFromCameraParametersWithoutCameraModeDelegate>(initCamParamsFromCameraParametersWithoutCameraModePtr);
            _initCamParamsFromAntennaSensorPositionOrientationFunc = Marshal.GetDelegateForFunctionPointer<InitCamParamsFromAntennaSensorPositionOrientationDelegate>(initCamParamsFromAntennaSensorPositionOrientationPtr);
            _initCamParamsWithValuesFunc = Marshal.GetDelegateForFunctionPointer<InitCamParamsWithValuesDelegate>(initCamParamsWithValuesPtr);
            _getCamParamsValuesFunc = Marshal.GetDelegateForFunctionPointer<GetCamParamsValuesDelegate>(getCamParamsValuesPtr);
            _getSportProjectionPointsFunc = Marshal.GetDelegateForFunctionPointer<GetSportProjectionPointsDelegate>(getSportProjectionPointsPtr);
            _testCallbacksFunc = Marshal.GetDelegateForFunctionPointer<TestCallbacksDelegate>(testCallbacksPtr);
            _sportTypeFunc = Marshal.GetDelegateForFunctionPointer<SportTypeDelegate>(sportTypePtr);
            _findSerialPortDevicesFunc = Marshal.GetDelegateForFunctionPointer<FindSerialPortDevicesDelegate>(findSerialPortDevicesPtr);
            _getSerialPortDeviceCountFunc = Marshal.GetDelegateForFunctionPointer<GetSerialPortDeviceCountDelegate>(getSerialPortDeviceCountPtr);
            _getSerialPortDeviceNameFunc = Marshal.GetDelegateForFunctionPointer<GetSerialPortDeviceNameDelegate>(getSerialPortDeviceNamePtr);
            _openSerialPortConnectionFunc = Marshal.GetDelegateForFunctionPointer<OpenSerialPortConnectionDelegate>(openSerialPortConnectionPtr);
            _findTcpDevicesFunc = Marshal.GetDelegateForFunctionPointer<FindTcpDevicesDelegate>(findTCPDevicesPtr);
            _getTcpDeviceCountFunc = Marshal.GetDelegateForFunctionPointer<GetTcpDeviceCountDelegate>(getTCPDeviceCountPtr);
            _getTcpDeviceNameFunc = Marshal.GetDelegateForFunctionPointer<GetTcpDeviceNameDelegate>(getTCPDeviceNamePtr);
            _getTcpDeviceHostFunc = Marshal.GetDelegateForFunctionPointer<GetTcpDeviceHostDelegate>(getTCPDeviceHostPtr);
            _getTcpDevicePortFunc = Marshal.GetDelegateForFunctionPointer<GetTcpDevicePortDelegate>(getTCPDevicePortPtr);
            _openTcpConnectionFunc = Marshal.GetDelegateForFunctionPointer<OpenTcpConnectionDelegate>(openTCPConnectionPtr);
            // Seventh-group bindings start here with closeConnection, in the same order as that
            // group's lookups.
            _closeConnectionFunc = Marshal.GetDelegateForFunctionPointer<CloseConnectionDelegate>(closeConnectionPtr);
            _ioStatusFunc = Marshal.GetDelegateForFunctionPointer<IoStatusDelegate>(ioStatusPtr);
            _activeFunc = Marshal.GetDelegateForFunctionPointer<ActiveDelegate>(activePtr);
            _avrConnectedFunc = Marshal.GetDelegateForFunctionPointer<AvrConnectedDelegate>(avrConnectedPtr);
            _dspPowerOffFunc = Marshal.GetDelegateForFunctionPointer<DspPowerOffDelegate>(dspPowerOffPtr);
            _levelingFunc = Marshal.GetDelegateForFunctionPointer<LevelingDelegate>(levelingPtr);
            _dspConnectedFunc = Marshal.GetDelegateForFunctionPointer<DspConnectedDelegate>(dspConnectedPtr);
            _dspArmingFunc = Marshal.GetDelegateForFunctionPointer<DspArmingDelegate>(dspArmingPtr);
            _dspArmedFunc = Marshal.GetDelegateForFunctionPointer<DspArmedDelegate>(dspArmedPtr);
            _dspTrackingFunc = Marshal.GetDelegateForFunctionPointer<DspTrackingDelegate>(dspTrackingPtr);
            _dspTemperatureFunc = Marshal.GetDelegateForFunctionPointer<DspTemperatureDelegate>(dspTemperaturePtr);
            _powerSaveModeFunc = Marshal.GetDelegateForFunctionPointer<PowerSaveModeDelegate>(powerSaveModePtr);
            _batteryExternalPowerConnectedFunc = Marshal.GetDelegateForFunctionPointer<BatteryExternalPowerConnectedDelegate>(batteryExternalPowerConnectedPtr);
            _batteryChargingFunc = Marshal.GetDelegateForFunctionPointer<BatteryChargingDelegate>(batteryChargingPtr);
            _batteryPercentageLevelFunc = Marshal.GetDelegateForFunctionPointer<BatteryPercentageLevelDelegate>(batteryPercentageLevelPtr);
            _avrInBootmanFunc = Marshal.GetDelegateForFunctionPointer<AvrInBootmanDelegate>(avrInBootmanPtr);
            _avrFirmwareVersionFunc = Marshal.GetDelegateForFunctionPointer<AvrFirmwareVersionDelegate>(avrFirmwareVersionPtr);
            _avrHardwareApplicationIDFunc = Marshal.GetDelegateForFunctionPointer<AvrHardwareApplicationIDDelegate>(avrHardwareApplicationIDPtr);
            _hasSerialNumberFunc = Marshal.GetDelegateForFunctionPointer<HasSerialNumberDelegate>(hasSerialNumberPtr);
            _serialNumberFunc = Marshal.GetDelegateForFunctionPointer<SerialNumberDelegate>(serialNumberPtr);
            _canSelfLevelFunc = Marshal.GetDelegateForFunctionPointer<CanSelfLevelDelegate>(canSelfLevelPtr);
            _canSleepFunc = Marshal.GetDelegateForFunctionPointer<CanSleepDelegate>(canSleepPtr);
            _canForceBatteryChargeFunc = Marshal.GetDelegateForFunctionPointer<CanForceBatteryChargeDelegate>(canForceBatteryChargePtr);
            _setShouldPowerOffOnCloseFunc = Marshal.GetDelegateForFunctionPointer<SetShouldPowerOffOnCloseDelegate>(setShouldPowerOffOnClosePtr);
            _shouldPowerOffOnCloseFunc = Marshal.GetDelegateForFunctionPointer<ShouldPowerOffOnCloseDelegate>(shouldPowerOffOnClosePtr);
            _setTargetTiltFunc = Marshal.GetDelegateForFunctionPointer<SetTargetTiltDelegate>(setTargetTiltPtr);
            _targetTiltFunc = Marshal.GetDelegateForFunctionPointer<TargetTiltDelegate>(targetTiltPtr);
            _relevelFunc = Marshal.GetDelegateForFunctionPointer<RelevelDelegate>(relevelPtr);
            _dspInBootmanFunc = Marshal.GetDelegateForFunctionPointer<DspInBootmanDelegate>(dspInBootmanPtr);
            _dspFirmwareVersionFunc = Marshal.GetDelegateForFunctionPointer<DspFirmwareVersionDelegate>(dspFirmwareVersionPtr);
            _dspBootmanVersionFunc = Marshal.GetDelegateForFunctionPointer<DspBootmanVersionDelegate>(dspBootmanVersionPtr);
            _dspHardwareIDFunc = Marshal.GetDelegateForFunctionPointer<DspHardwareIDDelegate>(dspHardwareIDPtr);
            _dspSensorModelFunc = Marshal.GetDelegateForFunctionPointer<DspSensorModelDelegate>(dspSensorModelPtr);
            _dspSensorApplicationFunc = Marshal.GetDelegateForFunctionPointer<DspSensorApplicationDelegate>(dspSensorApplicationPtr);
            _dspFirmwareApplicationFunc = Marshal.GetDelegateForFunctionPointer<DspFirmwareApplicationDelegate>(dspFirmwareApplicationPtr);
            _dspFullAppIDFunc = Marshal.GetDelegateForFunctionPointer<DspFullAppIDDelegate>(dspFullAppIDPtr);
            _dspDemoUnitFunc = Marshal.GetDelegateForFunctionPointer<DspDemoUnitDelegate>(dspDemoUnitPtr);
            _tiltFunc = Marshal.GetDelegateForFunctionPointer<TiltDelegate>(tiltPtr);
            _rollFunc = Marshal.GetDelegateForFunctionPointer<RollDelegate>(rollPtr);
            _hasCameraParametersFunc = Marshal.GetDelegateForFunctionPointer<HasCameraParametersDelegate>(hasCameraParametersPtr);
            _cameraParametersFunc = Marshal.GetDelegateForFunctionPointer<CameraParametersDelegate>(cameraParametersPtr);
            _hasCameraModesFunc = Marshal.GetDelegateForFunctionPointer<HasCameraModesDelegate>(hasCameraModesPtr);
            _cameraModesFunc = Marshal.GetDelegateForFunctionPointer<CameraModesDelegate>(cameraModesPtr);
            // Ninth-group setter and getter pairs are bound next to each other, for example
            // _setTargetArmedFunc followed by _targetArmedFunc, mirroring the lookup order.
            _setTargetPowerSaveModeFunc = Marshal.GetDelegateForFunctionPointer<SetTargetPowerSaveModeDelegate>(setTargetPowerSaveModePtr);
            _targetPowerSaveModeFunc = Marshal.GetDelegateForFunctionPointer<TargetPowerSaveModeDelegate>(targetPowerSaveModePtr);
            _setSingleShotModeFunc = Marshal.GetDelegateForFunctionPointer<SetSingleShotModeDelegate>(setSingleShotModePtr);
            _singleShotModeFunc = Marshal.GetDelegateForFunctionPointer<SingleShotModeDelegate>(singleShotModePtr);
            _setTargetArmedFunc = Marshal.GetDelegateForFunctionPointer<SetTargetArmedDelegate>(setTargetArmedPtr);
            _targetArmedFunc = Marshal.GetDelegateForFunctionPointer<TargetArmedDelegate>(targetArmedPtr);
            _setReprocessFunc = Marshal.GetDelegateForFunctionPointer<SetReprocessDelegate>(setReprocessPtr);
            _reprocessFunc = Marshal.GetDelegateForFunctionPointer<ReprocessDelegate>(reprocessPtr);
            _setShouldDownloadSampleFtpFunc = Marshal.GetDelegateForFunctionPointer<SetShouldDownloadSampleFtpDelegate>(setShouldDownloadSampleFTPPtr);
            _shouldDownloadSampleFtpFunc = Marshal.GetDelegateForFunctionPointer<ShouldDownloadSampleFtpDelegate>(shouldDownloadSampleFTPPtr);
            _startListenerDiscoveryFunc = Marshal.GetDelegateForFunctionPointer<StartListenerDiscoveryDelegate>(startListenerDiscoveryPtr);
            _stopListenerDiscoveryFunc = Marshal.GetDelegateForFunctionPointer<StopListenerDiscoveryDelegate>(stopListenerDiscoveryPtr);
            _setLicenseCompanyNameKeyFunc = Marshal.GetDelegateForFunctionPointer<SetLicenseCompanyNameKeyDelegate>(setLicenseCompanyNameKeyPtr);
            _fakeTriggerFunc = Marshal.GetDelegateForFunctionPointer<FakeTriggerDelegate>(fakeTriggerPtr);
            _disarmFunc = Marshal.GetDelegateForFunctionPointer<DisarmDelegate>(disarmPtr);
            _hasStreamingCameraFunc = Marshal.GetDelegateForFunctionPointer<HasStreamingCameraDelegate>(hasStreamingCameraPtr);
            _hasUSBCameraFunc = Marshal.GetDelegateForFunctionPointer<HasUSBCameraDelegate>(hasUSBCameraPtr);
            _supportsImageProcessorFunc = Marshal.GetDelegateForFunctionPointer<SupportsImageProcessorDelegate>(supportsImageProcessorPtr);
            _imageProcessorRunningFunc = Marshal.GetDelegateForFunctionPointer<ImageProcessorRunningDelegate>(imageProcessorRunningPtr);
            _startImageProcessorFunc = Marshal.GetDelegateForFunctionPointer<StartImageProcessorDelegate>(startImageProcessorPtr);
            _stopImageProcessorFunc = Marshal.GetDelegateForFunctionPointer<StopImageProcessorDelegate>(stopImageProcessorPtr);
            _supportsSensorActivationFunc = Marshal.GetDelegateForFunctionPointer<SupportsSensorActivationDelegate>(supportsSensorActivationPtr);
            _sensorActivationDataValidFunc = Marshal.GetDelegateForFunctionPointer<SensorActivationDataValidDelegate>(sensorActivationDataValidPtr);
            _sensorActivationIsBlackListedFunc = Marshal.GetDelegateForFunctionPointer<SensorActivationIsBlackListedDelegate>(sensorActivationIsBlackListedPtr);
            _writeSensorActivationFunc = Marshal.GetDelegateForFunctionPointer<WriteSensorActivationDelegate>(writeSensorActivationPtr);
            _sensorActivationStringFunc = Marshal.GetDelegateForFunctionPointer<SensorActivationStringDelegate>(sensorActivationStringPtr);
            _streamingCameraRunningFunc = Marshal.GetDelegateForFunctionPointer<StreamingCameraRunningDelegate>(streamingCameraRunningPtr);
            _streamingCameraSupportsDynamicBrightnessFunc = Marshal.GetDelegateForFunctionPointer<StreamingCameraSupportsDynamicBrightnessDelegate>(streamingCameraSupportsDynamicBrightnessPtr);
            _setStreamingCameraDynamicBrightnessFunc = Marshal.GetDelegateForFunctionPointer<SetStreamingCameraDynamicBrightnessDelegate>(setStreamingCameraDynamicBrightnessPtr);
            _cameraSupportsFusionModesFunc = Marshal.GetDelegateForFunctionPointer<CameraSupportsFusionModesDelegate>(cameraSupportsFusionModesPtr);
            _supportsFusionUpgradeFunc = Marshal.GetDelegateForFunctionPointer<SupportsFusionUpgradeDelegate>(supportsFusionUpgradePtr);
            _getFusionUpgradeFilenameFunc = Marshal.GetDelegateForFunctionPointer<GetFusionUpgradeFilenameDelegate>(getFusionUpgradeFilenamePtr);
            _fusionCameraRunningFunc = Marshal.GetDelegateForFunctionPointer<FusionCameraRunningDelegate>(fusionCameraRunningPtr);
            _hasCameraConfigFunc = Marshal.GetDelegateForFunctionPointer<HasCameraConfigDelegate>(hasCameraConfigPtr);
            _getCameraConfigFunc = Marshal.GetDelegateForFunctionPointer<GetCameraConfigDelegate>(getCameraConfigPtr);
            _hasEth0NetworkConfigFunc = Marshal.GetDelegateForFunctionPointer<HasEth0NetworkConfigDelegate>(hasETH0NetworkConfigPtr);
            _eth0NetworkConfigFunc = Marshal.GetDelegateForFunctionPointer<Eth0NetworkConfigDelegate>(eth0NetworkConfigPtr);
            _hasWlan0NetworkConfigFunc = Marshal.GetDelegateForFunctionPointer<HasWlan0NetworkConfigDelegate>(hasWLAN0NetworkConfigPtr);
            _wlan0NetworkConfigFunc = Marshal.GetDelegateForFunctionPointer<Wlan0NetworkConfigDelegate>(wlan0NetworkConfigPtr);
            _wlan0Supports5GHzFunc = Marshal.GetDelegateForFunctionPointer<Wlan0Supports5GHzDelegate>(wlan0Supports5GHzPtr);
            _wlan0Support5GHzChannelsFunc = Marshal.GetDelegateForFunctionPointer<Wlan0Support5GHzChannelsDelegate>(wlan0Support5GHzChannelsPtr);
            _wlan0Support5GHzChannelsExtendedRangeFunc = Marshal.GetDelegateForFunctionPointer<Wlan0Support5GHzChannelsExtendedRangeDelegate>(wlan0Support5GHzChannelsExtendedRangePtr);
            _wlan0SupportsWifiScanningFunc = Marshal.GetDelegateForFunctionPointer<Wlan0SupportsWifiScanningDelegate>(wlan0SupportsWifiScanningPtr);
            _wlan0WifiScanResultsCountFunc = Marshal.GetDelegateForFunctionPointer<Wlan0WifiScanResultsCountDelegate>(wlan0WifiScanResultsCountPtr);
            _wlan0WifiScanResultsSsidFunc = Marshal.GetDelegateForFunctionPointer<Wlan0WifiScanResultsSsidDelegate>(wlan0WifiScanResultsSSIDPtr);
            _wlan0WifiScanResultsFrequencyFunc = Marshal.GetDelegateForFunctionPointer<Wlan0WifiScanResultsFrequencyDelegate>(wlan0WifiScanResultsFrequencyPtr);
            _wlan0WifiScanResultsChannelFunc = Marshal.GetDelegateForFunctionPointer<Wlan0WifiScanResultsChannelDelegate>(wlan0WifiScanResultsChannelPtr);
            _wlan0WifiScanResultsSignalFunc = Marshal.GetDelegateForFunctionPointer<Wlan0WifiScanResultsSignalDelegate>(wlan0WifiScanResultsSignalPtr);
            _startCameraFunc = Marshal.GetDelegateForFunctionPointer<StartCameraDelegate>(startCameraPtr);
            _stopCameraFunc = Marshal.GetDelegateForFunctionPointer<StopCameraDelegate>(stopCameraPtr);
            _setCameraConfigFunc = Marshal.GetDelegateForFunctionPointer<SetCameraConfigDelegate>(setCameraConfigPtr);
            _setEth0NetworkConfigFunc = Marshal.GetDelegateForFunctionPointer<SetEth0NetworkConfigDelegate>(setETH0NetworkConfigPtr);
            _setWlan0NetworkConfigFunc = Marshal.GetDelegateForFunctionPointer<SetWlan0NetworkConfigDelegate>(setWLAN0NetworkConfigPtr);
            _applyNetworkConfigAndResetFunc = Marshal.GetDelegateForFunctionPointer<ApplyNetworkConfigAndResetDelegate>(applyNetworkConfigAndResetPtr);
            _setPrcFileLocationFunc = Marshal.GetDelegateForFunctionPointer<SetPrcFileLocationDelegate>(setPRCFileLocationPtr);
            _prcFileLocationFunc = Marshal.GetDelegateForFunctionPointer<PrcFileLocationDelegate>(prcFileLocationPtr);
            _setLogFileLocationFunc = Marshal.GetDelegateForFunctionPointer<SetLogFileLocationDelegate>(setLogFileLocationPtr);
            _logFileLocationFunc = Marshal.GetDelegateForFunctionPointer<LogFileLocationDelegate>(logFileLocationPtr);
            _downloadSampleFunc = Marshal.GetDelegateForFunctionPointer<DownloadSampleDelegate>(downloadSamplePtr);
            _setAbortFlagFunc = Marshal.GetDelegateForFunctionPointer<SetAbortFlagDelegate>(setAbortFlagPtr);
            _setFirmwareLocationFunc = Marshal.GetDelegateForFunctionPointer<SetFirmwareLocationDelegate>(setFirmwareLocationPtr);
            _firmwareLocationFunc = Marshal.GetDelegateForFunctionPointer<FirmwareLocationDelegate>(firmwareLocationPtr);
            _firmwarePackageVersionFunc = Marshal.GetDelegateForFunctionPointer<FirmwarePackageVersionDelegate>(firmwarePackageVersionPtr);
            _checkForPackageUpdateFunc = Marshal.GetDelegateForFunctionPointer<CheckForPackageUpdateDelegate>(checkForPackageUpdatePtr);
            _downloadFirmwarePackageFunc = Marshal.GetDelegateForFunctionPointer<DownloadFirmwarePackageDelegate>(downloadFirmwarePackagePtr);
            // The field name here is spelled differently from both the delegate type
            // CheckFirmwareUpdateAvailableDelegate and the export checkFirmwareUpdateAvailable, so
            // a text search for one will not find the other.
            _checkFirmwareUpdateAvailabeFunc = Marshal.GetDelegateForFunctionPointer<CheckFirmwareUpdateAvailableDelegate>(checkFirmwareUpdateAvailablePtr);
            _writeFirmwareFunc = Marshal.GetDelegateForFunctionPointer<WriteFirmwareDelegate>(writeFirmwarePtr);
            _uploadSampleFileFunc = Marshal.GetDelegateForFunctionPointer<UploadSampleFileDelegate>(uploadSampleFilePtr);
            // The 'zipFunc_' exports map to fields without the underscore and delegate types with
            // a capital 'ZipFunc_' prefix.
            _zipFuncClearFileListFunc = Marshal.GetDelegateForFunctionPointer<ZipFunc_ClearFileListDelegate>(zipFuncClearFileListPtr);
            _zipFuncAddFileFunc = Marshal.GetDelegateForFunctionPointer<ZipFunc_AddFileDelegate>(zipFuncAddFilePtr);
            _zipFuncCreateZipFileFunc = Marshal.GetDelegateForFunctionPointer<ZipFunc_CreateZipFileDelegate>(zipFuncCreateZipFilePtr);
            _zipFuncCreateZipFileWithPasswordFunc = Marshal.GetDelegateForFunctionPointer<ZipFunc_CreateZipFileWithPasswordDelegate>(zipFuncCreateZipFileWithPasswordPtr);
            _zipFuncExtractZipFileFunc = Marshal.GetDelegateForFunctionPointer<ZipFunc_ExtractZipFileDelegate>(zipFuncExtractZipFilePtr);
            _zipFuncExtractZipFileWithPasswordFunc = Marshal.GetDelegateForFunctionPointer<ZipFunc_ExtractZipFileWithPasswordDelegate>(zipFuncExtractZipFileWithPasswordPtr);
            // These delegate types end in 'DelegateDelegate' because each one wraps an export
            // whose own name already ends in 'Delegate'.
            _setOnRadarDeviceDiscoveryStartedDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarDeviceDiscoveryStartedDelegateDelegate>(setOnRadarDeviceDiscoveryStartedDelegatePtr);
            _setOnRadarDeviceDiscoveredDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarDeviceDiscoveredDelegateDelegate>(setOnRadarDeviceDiscoveredDelegatePtr);
            _setOnRadarDeviceDiscoveryFinishedDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarDeviceDiscoveryFinishedDelegateDelegate>(setOnRadarDeviceDiscoveryFinishedDelegatePtr);
            _setOnRadarOperatorStatusChangedDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarOperatorStatusChangedDelegateDelegate>(setOnRadarOperatorStatusChangedDelegatePtr);
            _setOnRadarNotifyResetConnectionDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarNotifyResetConnectionDelegateDelegate>(setOnRadarNotifyResetConnectionDelegatePtr);
            _setOnRadarNotifyRearLegNotOpenDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarNotifyRearLegNotOpenDelegateDelegate>(setOnRadarNotifyRearLegNotOpenDelegatePtr);
            _setOnRadarNotifyHardwareInitializationFailDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarNotifyHardwareInitializationFailDelegateDelegate>(setOnRadarNotifyHardwareInitializationFailDelegatePtr);
            _setOnRadarNotifyFirmwareIsEvaluationVersionDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarNotifyFirmwareIsEvaluationVersionDelegateDelegate>(setOnRadarNotifyFirmwareIsEvaluationVersionDelegatePtr);
            _setOnRadarDidSynchronizeAvrDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarDidSynchronizeAvrDelegateDelegate>(setOnRadarDidSynchronizeAVRDelegatePtr);
            _setOnRadarDidSynchronizeDspDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarDidSynchronizeDspDelegateDelegate>(setOnRadarDidSynchronizeDSPDelegatePtr);
            _setOnRadarDidSynchronizePiDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarDidSynchronizePiDelegateDelegate>(setOnRadarDidSynchronizePiDelegatePtr);
            _setOnRadarNotSupportedDspFirmwareApplicationDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarNotSupportedDspFirmwareApplicationDelegateDelegate>(setOnRadarNotSupportedDSPFirmwareApplicationDelegatePtr);
            _setOnRadarNotSupportedDspSensorModelDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarNotSupportedDspSensorModelDelegateDelegate>(setOnRadarNotSupportedDSPSensorModelDelegatePtr);
            _setOnRadarNotSupportedLicenseKeyDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarNotSupportedLicenseKeyDelegateDelegate>(setOnRadarNotSupportedLicenseKeyDelegatePtr);
            // From SetOnRadarStatusChanged through SetOnRadarBeginTracking, the field and type
            // names drop the trailing 'Delegate' of the export name. For example,
            // _setOnRadarStatusChangedFunc pairs with the export SetOnRadarStatusChangedDelegate.
            _setOnRadarStatusChangedFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarStatusChangedDelegate>(setOnRadarStatusChangedDelegatePtr);
            _setOnRadarTiltRollStatusChangedFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarTiltRollStatusChangedDelegate>(setOnRadarTiltRollStatusChangedDelegatePtr);
            _setOnRadarBatteryStatusChangedFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarBatteryStatusChangedDelegate>(setOnRadarBatteryStatusChangedDelegatePtr);
            _setOnRadarPeripheralStatusChangedFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarPeripheralStatusChangedDelegate>(setOnRadarPeripheralStatusChangedDelegatePtr);
            _setOnRadarTextMessageFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarTextMessageDelegate>(setOnRadarTextMessageDelegatePtr);
            _setOnRadarBeginTrackingFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarBeginTrackingDelegate>(setOnRadarBeginTrackingDelegatePtr);
            // Naming returns to the 'DelegateDelegate' pattern for the remaining callback setters.
            _setOnRadarCameraImagesAvailableDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarCameraImagesAvailableDelegateDelegate>(setOnRadarCameraImagesAvailableDelegatePtr);
            _setOnRadarPrcFileCreatedDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarPrcFileCreatedDelegateDelegate>(setOnRadarPRCFileCreatedDelegatePtr);
            _setOnRadarLogFileCreatedDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarLogFileCreatedDelegateDelegate>(setOnRadarLogFileCreatedDelegatePtr);
            _setOnRadarSampleFileDownloadAvailableDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarSampleFileDownloadAvailableDelegateDelegate>(setOnRadarSampleFileDownloadAvailableDelegatePtr);
            _setOnRadarSampleFileDownloadProgressDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarSampleFileDownloadProgressDelegateDelegate>(setOnRadarSampleFileDownloadProgressDelegatePtr);
            _setOnRadarSampleFileDownloadCompleteDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarSampleFileDownloadCompleteDelegateDelegate>(setOnRadarSampleFileDownloadCompleteDelegatePtr);
            _setOnRadarSampleFileUploadProgressDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarSampleFileUploadProgressDelegateDelegate>(setOnRadarSampleFileUploadProgressDelegatePtr);
            _setOnRadarSampleFileUploadCompleteDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarSampleFileUploadCompleteDelegateDelegate>(setOnRadarSampleFileUploadCompleteDelegatePtr);
            _setOnRadarWriteFirmwareProgressDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarWriteFirmwareProgressDelegateDelegate>(setOnRadarWriteFirmwareProgressDelegatePtr);
            _setOnRadarWriteFirmwareCompleteDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarWriteFirmwareCompleteDelegateDelegate>(setOnRadarWriteFirmwareCompleteDelegatePtr);
            _setOnRadarFirmwarePackageUpdateAvailableDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarFirmwarePackageUpdateAvailableDelegateDelegate>(setOnRadarFirmwarePackageUpdateAvailableDelegatePtr);
            _setOnRadarFirmwarePackageDownloadProgressDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarFirmwarePackageDownloadProgressDelegateDelegate>(setOnRadarFirmwarePackageDownloadProgressDelegatePtr);
            _setOnRadarFirmwarePackageDownloadCompleteDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarFirmwarePackageDownloadCompleteDelegateDelegate>(setOnRadarFirmwarePackageDownloadCompleteDelegatePtr);
            _setOnRadarFirmwareUpdateAvailableDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarFirmwareUpdateAvailableDelegateDelegate>(setOnRadarFirmwareUpdateAvailableDelegatePtr);
            _setOnRadarIsBlackListedDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarIsBlackListedDelegateDelegate>(setOnRadarIsBlackListedDelegatePtr);
            // Last of the 206 bindings. After this line every field the method assigns holds a
            // delegate built from a non-zero address.
            _setOnRadarSensorActivationWriteCompletedDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnRadarSensorActivationWriteCompletedDelegateDelegate>(setOnRadarSensorActivationWriteCompletedDelegatePtr);
            // Set only after every binding. If any GetDelegateForFunctionPointer call above threw,
            // Loaded would stay false and a later call would run the load again.
            Loaded = true;
            // Passes the _bypassNetworkProxy field to the library through SetBypassNetworkProxy.
            // This has to come after the bindings and the Loaded flag, because before them the
            // native function cannot be called. When the field is false, nothing is sent.
            if (_bypassNetworkProxy) SetBypassNetworkProxy(true);
            // Returns the Loaded flag, which was set to true just before the proxy call.
            return Loaded;
        }
    }
}
