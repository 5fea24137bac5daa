/*
 * Controls one IDS uEye camera through the uEye driver interop calls. OpenCamera initializes the
 * device and reads its sensor, board and auto-feature info, then LoadSettings sets the display
 * mode, area of interest, color mode and frame size and applies each configured setting or a
 * default. The configurator methods near the end are the main entry points: GetModeValue,
 * SetModeValue, the int and double get/set/range methods and StartAction. Most of them take a
 * shared lock, clamp values to ranges read from the driver, route to small properties that each
 * make one driver call, and log failures instead of throwing. The nonzero Handle from InitCamera
 * is the state every driver call depends on, alongside the cached auto-feature info and color
 * mode. The auto shutter, gain, frame-rate and white-balance switches depend on one another, so
 * SetModeValue flips them in fixed orders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using TelnoRen.Common;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Math;
using TelnoRen.Utilities.Time;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.IDS.Error;
using TelnoRen.Video.IDS.Interop;
using System.IO;
using TelnoRen.Services.Logging;

namespace TelnoRen.Video.IDS
{
    /// <summary>
    /// Serves both configurator interfaces with one object. Low-level helpers such as
    /// GetExposureRange or SetAoiSize return raw driver status codes and leave checking to the
    /// caller. Property getters and setters pass their return codes to
    /// UEyeError.ThrowExceptionForError. The interface methods catch and log exceptions.
    /// </summary>
    public class UEyeCamera : IUEyeConfigurator, IVideoSourceConfigurator
    {
        private readonly string _cameraSerial;
        private readonly VideoSourceUEye _videoSource;
        private readonly IPrecisionClock _systemClock;
        private readonly ISCLogger _logger;

        /// <summary>
        /// Board info filled by is_GetCameraInfo during OpenCamera and exposed through Info.
        /// GetCameraPeakBandwidth reads its Type field.
        /// </summary>
        private uEye.BOARDINFO _camInfo;
        private double _currentSettingsMaxFps;
        /// <summary>
        /// Sensor info filled during OpenCamera. LoadSettings uses it to choose the AOI size
        /// (sensor name and maximum width and height) and the color mode (nColorMode).
        /// </summary>
        private uEye.SENSORINFO _sensorInfo;
        /// <summary>
        /// Backing field for ColorMode. The ColorMode setter updates it only after the driver call
        /// has been checked, and GetBitsPixel, GetPixelFormat and the white-balance capability
        /// checks all read it.
        /// </summary>
        private int _colorMode;
        /// <summary>
        /// Auto-feature info read once per OpenCamera. Every CanUse* property tests a bit of its
        /// AutoAbility mask, so the capability checks are only meaningful after the camera has been
        /// opened.
        /// </summary>
        private uEye.UEYE_AUTO_INFO _autoInfo;
        /// <summary>
        /// Lock object for the configurator get/set/range methods. C# lock is reentrant, so
        /// SetDoubleSettingValue can call GetDoubleSettingRange, GetModeValue and SetModeValue
        /// while already holding it.
        /// </summary>
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Null until the first successful capability query. A failed query leaves it null, so the
        /// next read asks the driver again.
        /// </summary>
        private bool? _isFineExposureControlSupported;

        private bool? _isEdgeEnhancementSupported;

        /// <summary>
        /// Stamped with DateTime.Now at the end of every SetDoubleSettingValue and
        /// SetIntSettingValue call, including calls whose write failed and was only logged.
        /// </summary>
        public DateTime LastTimeSettingChanged
        {
            get;
            private set;
        }

        /// <summary>
        /// Only stores its collaborators and copies the video source identifier. No driver call
        /// happens here, so Handle stays 0 and IsOpen is false until OpenCamera succeeds.
        /// </summary>
        public UEyeCamera(VideoSourceUEye videoSource, IPrecisionClock systemClock, ISCLogger logger)
        {
            _videoSource = videoSource;
            _cameraSerial = videoSource.Identifier;
            _systemClock = systemClock;
            _logger = logger;
        }

        /// <summary>
        /// Holds default values until OpenCamera has run is_GetCameraInfo.
        /// </summary>
        public uEye.BOARDINFO Info
        {
            get { return _camInfo; }
        }

        /// <summary>
        /// Access to camera handle. Currently only used by FrameGrabber.
        /// </summary>
        public uint Handle
        {
            // Zero means no camera is open. InitCamera sets it only when is_InitCamera succeeds,
            // ExitCamera clears it only when is_ExitCamera succeeds, and every driver call in the
            // class passes it.
            get;
            private set;
        }

        /// <summary>
        /// Byte count of one image, computed in LoadSettings as width × height × whole bytes per
        /// pixel for the color mode chosen there.
        /// </summary>
        public int FrameSize
        {
            get;
            private set;
        }

        /// <summary>
        /// Every step must succeed in order. Init supplies Handle, the three info reads fill the
        /// cached structures, and LoadSettings relies on both. If a step's return code is turned
        /// into an exception, the steps after it are skipped, and a camera that was initialized
        /// stays open with Handle set.
        /// </summary>
        public void OpenCamera()
        {
            const bool performanceDiagnostics = true;

            using (var op = ProfilingHelper.Create("open ueye camera", performanceDiagnostics))
            {
                int ret1;
                // Reopening an already open camera first releases it, so the InitCamera call below
                // does not hit its "already open" branch and return 1 while the old handle is
                // kept.
                if (IsOpen())
                {
                    ExitCamera();
                }

                using (var p = ProfilingHelper.Create("init ueye camera", performanceDiagnostics))
                {
                    // The device ID from the video source is OR-ed with 0x8000 before being passed
                    // as the handle-in value, and no window handle is given. On success InitCamera
                    // stores the handle the driver writes back into Handle.
                    ret1 = InitCamera((uint)(((uint)VideoSource.DeviceID) | 0x8000), IntPtr.Zero);

                    UEyeError.ThrowExceptionForError(this, ret1);
                }

                using (var p = ProfilingHelper.Create("get sensor info", performanceDiagnostics))
                {
                    _sensorInfo = new uEye.SENSORINFO();

                    // Needs the Handle just set by InitCamera. The sensor info read here decides
                    // the AOI and color mode in LoadSettings.
                    ret1 = uEye.is_GetSensorInfo(Handle, ref _sensorInfo);

                    UEyeError.ThrowExceptionForError(this, ret1);
                }

                using (var p = ProfilingHelper.Create("get camera info", performanceDiagnostics))
                {
                    _camInfo = new uEye.BOARDINFO();
                    ret1 = uEye.is_GetCameraInfo(Handle, ref _camInfo);
                    UEyeError.ThrowExceptionForError(this, ret1);
                }

                // After this read, all CanUse* properties answer from _autoInfo.AutoAbility
                // without further driver calls.
                using (var p = ProfilingHelper.Create("get auto info", performanceDiagnostics))
                {
                    _autoInfo = new uEye.UEYE_AUTO_INFO();
                    ret1 = uEye.is_GetAutoInfo(Handle, ref _autoInfo);
                    UEyeError.ThrowExceptionForError(this, ret1);
                }

                // Keeps each AC_AUTOFEATURES member whose bit is set in AutoAbility. If
                // AutoAbility had only the shutter and gain bits set, the list and the log line
                // would name just those two. A member with value 0 can never match.
                var supported = Enum.GetValues(typeof (uEye.AC_AUTOFEATURES)).Cast<uEye.AC_AUTOFEATURES>()
                    .Where(r => (_autoInfo.AutoAbility & (uint) r) != 0).ToList();


                // The list is empty when the camera reports no auto features, and the log line
                // then shows nothing after the colon.
                Log.Video.Info("UEyeCamera.Open: autosupport: " + string.Join(",", supported.Select(a => a.ToString()).ToArray()));

                using (var p = ProfilingHelper.Create("load settings", performanceDiagnostics))
                {
                    // Runs last because it needs the sensor info for AOI and color mode, and the
                    // auto info for the mode defaults applied through SetModeValue.
                    LoadSettings();
                }
            }
        }

        /// <summary>
        /// Order matters here. The AOI and color mode are set before the image size is read back,
        /// and FrameSize uses both. The settings pass then writes the pixel clock before the modes
        /// and the frame rate, so the default frame rate reads its range after those writes.
        /// </summary>
        private unsafe void LoadSettings()
        {
            // Selects DIB display mode before any image format is set. A failing return code is
            // handed to ThrowExceptionForError before AOI work starts.
            int ret = uEye.is_SetDisplayMode(Handle, (int) uEye.IS_SET_DM.DIB);

            UEyeError.ThrowExceptionForError(this, ret);

            int paramWidth = 0;
            int paramHeight = 0;

            // AOI is set only when the driver reports arbitrary AOI support. Otherwise the camera
            // keeps whatever image size it already has, and FrameSize below follows that size.
            bool isAOI = IsAOISupported();

            if (isAOI)
            {
                // One sensor name is matched exactly and given a fixed 540 × 480 area. Every other
                // sensor gets its full reported maximum.
                if (_sensorInfo.strSensorName == "UI122xLE-C")
                {
                        paramWidth = 540;
                        paramHeight = 480;
                }
                else
                {
                    paramWidth = (int) _sensorInfo.nMaxWidth;
                    paramHeight = (int) _sensorInfo.nMaxHeight;
                }

                // The area always starts at the sensor origin (0,0). Only width and height vary.
                var aoiRect = new uEye.IS_RECT
                                     {
                                         s32X = 0,
                                         s32Y = 0,
                                         s32Width = paramWidth,
                                         s32Height = paramHeight
                                     };

                ret = uEye.is_AOI(Handle, (uint) uEye.Command.IMAGE_SIZE, &aoiRect,
                             (uint) Marshal.SizeOf(aoiRect));

                UEyeError.ThrowExceptionForError(this, ret);
            }

            // Raw sensors get Bayer 8-bit when the settings ask for it, otherwise packed RGB 8.
            // Monochrome sensors get Mono8. Any other sensor type leaves ColorMode at its previous
            // value (0 on a fresh object). Each assignment goes through the ColorMode setter,
            // which calls is_SetColorMode.
            if (_sensorInfo.nColorMode == (byte) uEye.ColorMode.SensorRaw)
            {
                if (_videoSource.SettingsUEye.UseBayerColorMode)
                {
                    ColorMode = (int) uEye.ColorMode.BayerRGBGr8; // 11 (0xb)
                }
                else
                {
                    ColorMode = (int) uEye.ColorMode.RGB8Packed; // 1
                }
            }
            else if (_sensorInfo.nColorMode == (byte) uEye.ColorMode.Monochrome)
            {
                ColorMode = (int) uEye.ColorMode.Mono8; // (0x6)
                // Only the monochrome branch calls is_SetRopEffect with RENDER_S0 and a value of
                // 1.
                ret = uEye.is_SetRopEffect(Handle, (int) uEye.IS_RENDER_MODE.RENDER_S0, 1, 0);
                UEyeError.ThrowExceptionForError(this, ret);
            }

            // Reads back the image size that is actually in effect, so FrameSize follows the
            // driver's size and not the width and height requested above.
            var imageSize = new uEye.IS_SIZE_2D {s32Width = 0, s32Height = 0};

            ret = uEye.is_AOI(Handle, (uint) uEye.Command.IMAGE_GET_SIZE, &imageSize,
                         (uint) Marshal.SizeOf(imageSize));

            // FrameSize below uses integer bytes per pixel. For example, a 1280 × 1024 image in
            // RGB8Packed (24 bits, so 3 bytes) gives 1280 × 1024 × 3 = 3,932,160. Mono8 or Bayer 8
            // (1 byte) gives 1,310,720.
            UEyeError.ThrowExceptionForError(this, ret);

            // get the number of bytes per pixel
            // calculate image size of memory to allocate
            FrameSize = imageSize.s32Width*imageSize.s32Height*GetBytePerPixel();

            // Each UpdateSetting call writes the configured value if there is one, otherwise the
            // default factory's value, and skips the setting when both are null. Each write is
            // then clamped and applied by the Set*SettingValue or SetModeValue methods, which log
            // rather than throw.
            var vss = VideoSource.SettingsUEye;

            // The default pixel clock is 90 % of the driver's maximum, rounded down. For example,
            // a maximum of 86 gives floor(77.4) = 77. The range is read when the factory runs,
            // only if no configured value exists.
            UpdateSetting(UEyeIntValueSetting.PixelClockValue, vss.PixelClock, () => (int) Math.Floor(this.GetIntSettingRange(UEyeIntValueSetting.PixelClockValue).Max*0.9));

            // Mode defaults: auto exposure, manual frame rate, auto gain, auto white balance. They
            // apply in this order, so the frame-rate default of Manual turns off any auto frame
            // rate that the exposure step enabled.
            UpdateSetting(UEyeModeValueSetting.ExposureMode, vss.ExposureMode, () => "Auto");
            UpdateSetting(UEyeModeValueSetting.FrameRateMode, vss.FrameRateMode, () => "Manual");
            UpdateSetting(UEyeModeValueSetting.MasterGainMode, vss.MasterGainMode, () => "Auto");
            UpdateSetting(UEyeModeValueSetting.WhiteBalanceMode, vss.WhiteBalanceMode, () => "Auto");

            // With no configured value, the frame rate goes to the maximum of the range read at
            // this point, after the pixel clock and modes above have been written. A failed range
            // read yields 0.
            UpdateSetting(UEyeDoubleSettingValue.FrameRateValue, vss.FrameRate, () => this.GetDoubleSettingRange(UEyeDoubleSettingValue.FrameRateValue).Max);
            // A null default factory means that without a configured value the camera's current
            // exposure is left untouched. The same holds for the gain and white-balance values
            // below.
            UpdateSetting(UEyeDoubleSettingValue.ExposureValue, vss.ExposureValue, null);
            // The default auto-exposure maximum of 2 goes through the ExposureAutoMax path of
            // SetDoubleSettingValue. That path switches frame-rate mode and auto shutter
            // temporarily while writing.
            UpdateSetting(UEyeDoubleSettingValue.ExposureAutoMax, vss.ExposureAutoMax, ()=>2);

            UpdateSetting(UEyeIntValueSetting.MasterGainValue, vss.MasterGainValue, null);
            UpdateSetting(UEyeIntValueSetting.AutoWhiteBalanceRedOffset, vss.AutoWhiteBalanceRedOffset, null);
            UpdateSetting(UEyeIntValueSetting.AutoWhiteBalanceBlueOffset, vss.AutoWhiteBalanceBlueOffset, null);
            UpdateSetting(UEyeIntValueSetting.WhiteBalanceColorGainRedValue, vss.WhiteBalanceColorGainRedValue, null);
            UpdateSetting(UEyeIntValueSetting.WhiteBalanceColorGainGreenValue, vss.WhiteBalanceColorGainGreenValue, null);
            UpdateSetting(UEyeIntValueSetting.WhiteBalanceColorGainBlueValue, vss.WhiteBalanceColorGainBlueValue, null);
            // Edge enhancement defaults to 4. When IsEdgeEnhancementSupported is false, its range
            // is 0..0, so the clamp in SetIntSettingValue bounds the value by zero.
            UpdateSetting(UEyeIntValueSetting.EdgeEnhancement, vss.EdgeEnhancement, () => 4);
        }

        /// <summary>
        /// Asks the driver whether arbitrary AOI sizes are supported. Any nonzero reply means yes.
        /// A failed query, or a reply of 0, gives false.
        /// </summary>
        private unsafe bool IsAOISupported()
        {
            var val = -1;
            var isAOI = false;
            // A return of 0 is treated as success here. val starts at -1 but is only read when the
            // call succeeded.
            if (uEye.is_ImageFormat(Handle, (uint) uEye.Command.IMGFRMT_CMD_GET_ARBITRARY_AOI_SUPPORTED, &val,
                               (uint) Marshal.SizeOf(val)) == 0)
            {
                isAOI = val != 0;
            }

            return isAOI;
        }

        /// <summary>
        /// Applies an int setting from configuration, falling back to the default factory. The
        /// nullable check decides, so a configured 0 counts as a value and is written.
        /// </summary>
        private void UpdateSetting(UEyeIntValueSetting ueyeSetting, int? setting,Func<int> defaultValue = null)
        {
            if (setting.HasValue && setting.HasValue)
            {
                SetIntSettingValue(ueyeSetting, setting.Value);
            }
            else if (defaultValue != null)
            {
                SetIntSettingValue(ueyeSetting, defaultValue());
            }
        }

        /// <summary>
        /// Double counterpart of the int overload. A configured value wins, then the default
        /// factory, and with both null nothing is written.
        /// </summary>
        private void UpdateSetting(UEyeDoubleSettingValue ueyeSetting, double? setting , Func<double> defaultValue = null)
        {
            if (setting != null && setting.HasValue)
            {
                SetDoubleSettingValue(ueyeSetting, setting.Value);
            }
            else if (defaultValue != null)
            {
                SetDoubleSettingValue(ueyeSetting, defaultValue());
            }
        }

        /// <summary>
        /// Mode counterpart of the other overloads. Any non-null string, including an unknown mode
        /// name, goes to SetModeValue, and an unknown name matches none of its cases, so nothing
        /// changes.
        /// </summary>
        private void UpdateSetting(UEyeModeValueSetting ueyeSetting, string setting , Func<string> defaultValue = null)
        {
            if (setting != null)
            {
                SetModeValue(ueyeSetting, setting);
            }
            else if (defaultValue != null)
            {
                SetModeValue(ueyeSetting, defaultValue());
            }
        }

        /// <summary>
        /// Returns the driver status code. The three ref values are copied into a pinned array as
        /// initial contents and overwritten only on success, so on failure the caller keeps its own
        /// inputs.
        /// </summary>
        public unsafe int GetExposureRange(ref double dblMinExp, ref double dblMaxExp, ref double dblInterExp)
        {
            int nRet;
            var range = new[] {dblMinExp, dblMaxExp, dblInterExp};
            fixed (double* r = range)
            {
                // The buffer size is three doubles, 3 × 8 = 24 bytes, matching the pinned array
                // the driver fills in place.
                nRet = uEye.is_Exposure(Handle, (uint) uEye.Command.EXPOSURE_CMD_GET_EXPOSURE_RANGE, r,
                              (uint) (3*Marshal.SizeOf(dblMinExp)));

                if (nRet != (int) uEye.Status.SUCCESS)
                {
                    return nRet;
                }

                // The results are copied out inside the fixed block, while the array is still
                // pinned. The copy runs only after the success check above.
                dblMinExp = range[0];
                dblMaxExp = range[1];
                dblInterExp = range[2];
            }


            return nRet;
        }


        /// <summary>
        /// Same pattern as GetExposureRange but with three uints, 3 × 4 = 12 bytes. The outputs are
        /// minimum, maximum and increment of the pixel clock, despite the parameter names.
        /// </summary>
        public unsafe int GetPixelClockRange(ref uint dblMinExp, ref uint dblMaxExp, ref uint dblInterExp)
        {
            int nRet;
            var range = new[] {dblMinExp, dblMaxExp, dblInterExp};
            fixed (uint* r = range)
            {
                nRet = uEye.is_PixelClock(Handle, (uint) uEye.Command.PIXELCLOCK_CMD_GET_RANGE, r,
                                  (uint) (3*Marshal.SizeOf(dblMinExp)));

                if (nRet != (int)uEye.Status.SUCCESS)
                {
                    return nRet;
                }
                dblMinExp = range[0];
                dblMaxExp = range[1];
                dblInterExp = range[2];
            }


            return nRet;
        }

        /// <summary>
        /// Same as GetExposureRange but asks for the fine-increment exposure range.
        /// GetDoubleSettingRange uses this one when IsFineExposureControlSupported is true.
        /// </summary>
        public unsafe int GetExposureFineIncrementRange(ref double dblMinExp, ref double dblMaxExp, ref double dblInterExp)
        {
            int nRet;
            var range = new[] { dblMinExp, dblMaxExp, dblInterExp };
            fixed (double* r = range)
            {
                nRet = uEye.is_Exposure(Handle, (uint) uEye.Command.EXPOSURE_CMD_GET_FINE_INCREMENT_RANGE, r,
                                    (uint)(3 * Marshal.SizeOf(dblMinExp)));

                if (nRet != (int)uEye.Status.SUCCESS)
                {
                    return nRet;
                }

                dblMinExp = range[0];
                dblMaxExp = range[1];
                dblInterExp = range[2];

            }


            return nRet;
        }

        /// <summary>
        /// Reads the exposure capability word once and caches whether the fine-increment bit is
        /// set. After a successful query the driver is not asked again for the life of this object.
        /// </summary>
        public unsafe bool IsFineExposureControlSupported
        {
            get
            {
                if (_isFineExposureControlSupported != null)
                {
                    return _isFineExposureControlSupported.Value;
                }

                uint dblCapabilities = 0;
                int ret = uEye.is_Exposure(Handle, (uint)uEye.Command.EXPOSURE_CMD_GET_CAPS, &dblCapabilities, (uint)Marshal.SizeOf(dblCapabilities));
                if (ret == (int)uEye.Status.SUCCESS)
                {
                    // The answer is cached only when the query succeeded.
                    _isFineExposureControlSupported = (dblCapabilities & (uint) uEye.IS_EXPOSURE_CAPS.EXPOSURE_CAP_FINE_INCREMENT) != 0;
                    
                }

                // If the capability query failed, the answer is false for this read, and the next
                // read retries the query.
                return _isFineExposureControlSupported ?? false;

            }
        }

        /// <summary>
        /// Returns whatever the query left in the capability word, or 0 if nothing was written. The
        /// driver's status code is discarded, so a failure cannot be told apart from an empty
        /// capability set.
        /// </summary>
        public unsafe int GetExposureSupportedMode()
        {
            uint dblCapabilities = 0;
            int nRet = uEye.is_Exposure(Handle, 1, &dblCapabilities,
                (uint)Marshal.SizeOf(dblCapabilities));
            return (int)dblCapabilities;
        }

        /// <summary>
        /// A cached answer wins if one exists. Otherwise support is decided only by the current
        /// ColorMode not being SensorRaw, without asking the driver.
        /// </summary>
        public bool IsEdgeEnhancementSupported
        {
            get
            {
                if (_isEdgeEnhancementSupported != null)
                {
                    return _isEdgeEnhancementSupported.Value;
                }

                return ColorMode != (int)uEye.ColorMode.SensorRaw;
            }
        }

        /// <summary>
        /// Fills minimum, maximum and increment from the driver into a pinned uint array of 12
        /// bytes. The outputs keep their inputs when the status is not SUCCESS.
        /// </summary>
        public unsafe int GetEdgeEnhancementRange(ref uint outMin, ref uint outMax, ref uint outInc)
        {
            int nRet;

            uint[] range = new[] { outMin, outMax, outInc };
            fixed (uint* r = range)
            {
                nRet = uEye.is_EdgeEnhancement(Handle, 1, r, (uint)(3 * Marshal.SizeOf(outMin)));
                if (nRet != (int)uEye.Status.SUCCESS)
                {
                    return nRet;
                }

                outMin = range[0];
                outMax = range[1];
                outInc = range[2];
            }

            return nRet;
        }

        /// <summary>
        /// Neither accessor checks the driver status. The getter returns 0 if the call wrote
        /// nothing, and a failed write goes unnoticed by SetIntSettingValue.
        /// </summary>
        public unsafe uint EdgeEnhancement
        {
            get
            {
                uint pnValue = 0;
                uEye.is_EdgeEnhancement(Handle, (uint)uEye.Command.EDGE_ENHANCEMENT_CMD_GET, &pnValue, (uint)Marshal.SizeOf(pnValue));

                return pnValue;
            }

            set
            {
                uEye.is_EdgeEnhancement(Handle, (uint)uEye.Command.EDGE_ENHANCEMENT_CMD_SET, &value, (uint)Marshal.SizeOf(value));
            }
        }

        /// <summary>
        /// Returns the value the driver reports for supported hot-pixel settings. A failing status
        /// goes to ThrowExceptionForError first.
        /// </summary>
        public unsafe int AvailableHotPixelModes
        {
            get
            {
                var pnValue = 0;
                var ret = uEye.is_HotPixel(Handle, (uint)uEye.Command.CMD_GET_SUPPORTED_SETTINGS, &pnValue, (uint)Marshal.SizeOf(typeof(int)));

                UEyeError.ThrowExceptionForError(this, ret);

                return pnValue;
            }
        }

        /// <summary>
        /// Current exposure time as the driver reports it, read and written as a double.
        /// </summary>
        public unsafe double ExposureTime
        {
            get
            {
                var pnValue = 0d;
                var ret = uEye.is_Exposure(Handle, (uint)uEye.Command.EXPOSURE_CMD_GET_EXPOSURE, &pnValue, (uint)Marshal.SizeOf(typeof(double)));
                UEyeError.ThrowExceptionForError(this, ret);
                return pnValue;
            }
            set
            {
                // The warning does not stop the write. The exposure value is still sent and its
                // return code checked, whatever the auto shutter state.
                if (UseAutoShutter || UseAutoShutterSensor)
                {
                    Log.Video.Warn("UEyeCamera.ExposureTime: can not set when UseAutoShutter/UseAutoShutterSensor is enabled");
                }

                var ret = uEye.is_Exposure(Handle,
                   (uint)uEye.Command.EXPOSURE_CMD_SET_EXPOSURE, &value,
                   (uint)Marshal.SizeOf(typeof(double)));
                UEyeError.ThrowExceptionForError(this, ret);
            }
        }

        /// <summary>
        /// Passes the double directly as the long-exposure enable parameter and returns the raw
        /// status code to the caller.
        /// </summary>
        public unsafe int SetExposureLongTerm(double dEnable)
        {
            return uEye.is_Exposure(Handle, (uint)uEye.Command.EXPOSURE_CMD_LONG_EXPOSURE_ENABLE, &dEnable,
                                 (uint)Marshal.SizeOf(dEnable));
        }

        /// <summary>
        /// Reads is_GetFramesPerSecond. The FrameRate property instead reads the frame rate set on
        /// the camera through is_SetFrameRate.
        /// </summary>
        public double CurrentFrameRate
        {
            get
            {
                double dblNewFPS = 0;
                var ret = uEye.is_GetFramesPerSecond(Handle, ref dblNewFPS);
                UEyeError.ThrowExceptionForError(this, ret);
                return dblNewFPS;
            }
        }

        /// <summary>
        /// Gets or sets the frame rate. This is the rate that the camera provides images, not the current system frame rate.
        /// </summary>
        /// <value>The frame rate.</value>
        public double FrameRate
        {
            // Queries the frame rate currently set on the camera. The status code is not checked,
            // so a failed query returns 0.
            get
            {
                Double currFPS = 0;
                uEye.is_SetFrameRate(Handle, uEye.IS_GET_FRAMERATE, ref currFPS);
                return currFPS;
            }
            set
            {
                // When either auto frame-rate mode is on, a requested rate is dropped without a
                // warning or exception. SetDoubleSettingValue still stamps LastTimeSettingChanged.
                if (UseAutoFrameRate || UseAutoFrameRateSensor) //can not set when use auto frame rate is enabled
                {
                    //can not set when use auto frame rate is enabled
                    return;
                }

                var dNewFPS = 0.0;
                // dNewFPS receives the rate the driver actually applied, but it is not returned.
                // Read FrameRate afterwards to see it.
                var ret = uEye.is_SetFrameRate(Handle, value, ref dNewFPS);
                UEyeError.ThrowExceptionForError(this, ret);
            }
        }

        /// <summary>
        /// Gets or sets the pixel clock rate. This is the rate (in MHz) at which pixel data is transmitted.
        /// </summary>
        /// <value>The pixel clock rate.</value>
        public unsafe int PixelClock
        {
            // The getter does not check the status code. If the call fails, the uninitialized
            // local is returned.
            get
            {
                uint currPixelclock;
                uEye.is_PixelClock(Handle, (uint) uEye.Command.PIXELCLOCK_CMD_GET, &currPixelclock,
                              (uint) Marshal.SizeOf(typeof (uint)));
                return (int) currPixelclock;
            }
            set
            {
                // Both auto shutter modes are switched off before the pixel clock is written. They
                // are not restored afterwards, so changing the clock leaves exposure in manual
                // mode.
                if (UseAutoShutter || UseAutoShutterSensor)
                {
                    if (UseAutoShutter)
                    {
                        UseAutoShutter = false;
                    }

                    if (UseAutoShutterSensor)
                    {
                        UseAutoShutterSensor = false;
                    }
                    
                }
               
                var ret = uEye.is_PixelClock(Handle, (uint) uEye.Command.PIXELCLOCK_CMD_SET, &value,
                               (uint) Marshal.SizeOf(typeof (uint)));

                UEyeError.ThrowExceptionForError(this, ret);
            }
        }

        public int GetSupportedHardwareGamma()
        {
            return SetHardwareGamma(uEye.IS_SET_HW_GAMMA_GET_SUPPORTED);
        }


        /// <summary>
        /// Reads the current AOI rectangle. Position and size outputs are overwritten only when the
        /// call returns SUCCESS, and the status is returned.
        /// </summary>
        public unsafe int GetAoiSize(ref int nPosX, ref int nPosY, ref int nWidth, ref int nHeight)
        {
            int nRet = 0;

            var aoiRect = new uEye.IS_RECT();
            /* Important:
                 Many cameras have only a few AOI modifications that can be changed while the camera is open; if
                 this is the case also IS_AOI_IMAGE_SET_AOI will return an error.
                 (see: IS_CAPS_... and SENSORINFO::nSensorID in uEye.h)
                 In this case use the circumventive call of is_AOI() via mode
                 IS_AOI_IMAGE_GET_POS_MIN to get the minimum position and all AOI dimensions as well as their
                 horizontal/vertical
                 steppings inside the minimum position and the maximum dimensions.
                 (see below)
              */
            nRet = uEye.is_AOI(Handle, (uint) uEye.Command.IMAGE_AOI, &aoiRect, (uint) Marshal.SizeOf(aoiRect));
            if (nRet == (int) uEye.Status.SUCCESS)
            {
                // get data from structure
                nPosX = aoiRect.s32X;
                nPosY = aoiRect.s32Y;
                nWidth = aoiRect.s32Width;
                nHeight = aoiRect.s32Height;
            }
            return nRet;
        }

        
        /// <summary>
        /// Sends the given rectangle as the image size. The ref parameters are only read, never
        /// written back, and the raw status is returned.
        /// </summary>
        public unsafe int SetAoiSize(ref int nPosX, ref int nPosY, ref int nWidth, ref int nHeight)
        {
            var aoiRect = new uEye.IS_RECT();

            aoiRect.s32X = nPosX;
            aoiRect.s32Y = nPosY;
            aoiRect.s32Width = nWidth;
            aoiRect.s32Height = nHeight;

            var nRet = uEye.is_AOI(Handle, (uint)uEye.Command.IMAGE_SIZE, &aoiRect, (uint)Marshal.SizeOf(aoiRect));
            return nRet;
        }

        /// <summary>
        /// This method and the AOI getters below follow one pattern: query one point or size
        /// structure and copy it into the ref outputs only when the query succeeds.
        /// </summary>
        public unsafe int GetAoiPosInc(ref int xPosInc, ref int yPosInc)
        {
            var nRet = 0;
            var size2d = new uEye.IS_POINT_2D();

            nRet = uEye.is_AOI(Handle, (uint)uEye.Command.IMAGE_POS_INC, &size2d, (uint)Marshal.SizeOf(size2d));
            if (nRet == (int)uEye.Status.SUCCESS)
            {
                // get data from structure
                xPosInc = size2d.s32X;
                yPosInc = size2d.s32Y;

            }
            return 0;
        }

        public unsafe int GetAoiSizeInc(ref int xSizeInc, ref int ySizeInc)
        {
            var nRet = 0;
            var size2d = new uEye.IS_SIZE_2D();

            nRet = uEye.is_AOI(Handle, (uint)uEye.Command.IMAGE_SIZE_INC, &size2d, (uint)Marshal.SizeOf(size2d));
            if (nRet == (int)uEye.Status.SUCCESS)
            {
                // get data from structure
                xSizeInc = size2d.s32Width;
                ySizeInc = size2d.s32Height;
            }
            return 0;
        }


        public unsafe int GetAoiPosMax(ref int xPosMax, ref int yPosMax)
        {
            var nRet = 0;
            var size2d = new uEye.IS_POINT_2D();

            nRet = uEye.is_AOI(Handle, (uint)uEye.Command.IMAGE_POS_MAX, &size2d, (uint)Marshal.SizeOf(size2d));
            if (nRet == (int)uEye.Status.SUCCESS)
            {
                // get data from structure
                xPosMax = size2d.s32X;
                yPosMax = size2d.s32Y;
            }
            return 0;
        }

        public unsafe int GetAoiSizeMax(ref int xSizeMax, ref int ySizeMax)
        {
            var nRet = 0;
            var size2d = new uEye.IS_SIZE_2D();

            nRet = uEye.is_AOI(Handle, (uint)uEye.Command.IMAGE_SIZE_MAX, &size2d, (uint)Marshal.SizeOf(size2d));
            if (nRet == (int)uEye.Status.SUCCESS)
            {
                // get data from structure
                xSizeMax = size2d.s32Width;
                ySizeMax = size2d.s32Height;
            }
            return 0;
        }

        public unsafe int GetAoiPosMin(ref int xPosMin, ref int yPosMin)
        {
            var nRet = 0;
            var size2d = new uEye.IS_POINT_2D();

            nRet = uEye.is_AOI(Handle, (uint)uEye.Command.IMAGE_POS_MIN, &size2d, (uint)Marshal.SizeOf(size2d));
            if (nRet == (int)uEye.Status.SUCCESS)
            {
                // get data from structure
                xPosMin = size2d.s32X;
                yPosMin = size2d.s32Y;
            }
            return 0;
        }

        public unsafe int GetAoiSizeMin(ref int xSizeMin, ref int ySizeMin)
        {
            var nRet = 0;
            var size2d = new uEye.IS_SIZE_2D();

            nRet = uEye.is_AOI(Handle, (uint)uEye.Command.IMAGE_SIZE_MIN, &size2d, (uint)Marshal.SizeOf(size2d));
            if (nRet == (int)uEye.Status.SUCCESS)
            {
                // get data from structure
                xSizeMin = size2d.s32Width;
                ySizeMin = size2d.s32Height;
            }
            return 0;
        }


        /// <summary>
        /// Width of the current AOI. If the AOI query fails, the local keeps its initial 0 and 0 is
        /// returned.
        /// </summary>
        public int GetImageWidth()
        {
            int posX = 0;
            int posY = 0;
            int width = 0;
            int height = 0;

            GetAoiSize(ref posX, ref posY, ref width, ref height);
            return width;
        }

        /// <summary>
        /// Height counterpart of GetImageWidth, with the same fallback of 0 when the AOI query
        /// fails.
        /// </summary>
        public int GetImageHeight()
        {
            var posX = 0;
            var posY = 0;
            var width = 0;
            var height = 0;

            GetAoiSize(ref posX, ref posY, ref width, ref height);
            return height;
        }

       
        /// <summary>
        /// The three Bayer color modes listed here exclude sensor white balance whatever the camera
        /// reports. Only then is the AC_AUTO_WB_SENSOR bit in the cached auto info consulted.
        /// </summary>
        public bool CanUseAutoWhiteBalanceSensor
        {
            get
            {
               if (ColorMode == (int) uEye.ColorMode.BayerRGBGr8 ||
                ColorMode == (int) uEye.ColorMode.BayerRGGB12UnpackedInvalid ||
                ColorMode == (int)uEye.ColorMode.BayerRGGB16UnpackedInvalid)
                {
                    return false;
                
                }

                return (_autoInfo.AutoAbility & (int) uEye.AC_AUTOFEATURES.AC_AUTO_WB_SENSOR) != 0;
            }
        }

        /// <summary>
        /// When the capability check fails, the getter returns false without a driver call.
        /// Otherwise the driver's enable flag counts as on when it lies within 0.1 of 1.0.
        /// </summary>
        public bool UseAutoWhiteBalanceSensor
        {
            get
            {
                if (!CanUseAutoWhiteBalanceSensor)
                {
                    //not supported
                    //use auto white balance is required for this
                    return false;
                }
                Double pval2 = 0;
                Double pval1 = 0;

                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_GET_ENABLE_AUTO_WHITEBALANCE_SENSOR, ref pval1, ref pval2);
                UEyeError.ThrowExceptionForError(this, ret);

                //0.1 tolerance because of rounding
                return Math.Abs(pval1-1.0) < 0.1;

            }

            set
            {
                if (!CanUseAutoWhiteBalanceSensor)
                {
                    //not supported
                    //use auto white balance is required for this
                    Log.Video.Warn("UEyeCamera.UseAutoWhiteBalanceSensor: not supported");
                    return;
                }

                // The setter skips the driver write when the current state, read from the driver,
                // already matches.
                if (UseAutoWhiteBalanceSensor == value)
                {
                    return;
                }

                Double pval2 = 0;
                Double pval1 = value ? 1 : 0;
                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_SET_ENABLE_AUTO_WHITEBALANCE_SENSOR, ref pval1, ref pval2);
                UEyeError.ThrowExceptionForError(this, ret);

                
            }

        }


        /// <summary>
        /// Same Bayer-mode exclusion as CanUseAutoWhiteBalanceSensor, but it tests the AC_AUTO_WB
        /// bit.
        /// </summary>
        public bool CanUseAutoWhiteBalance
        {
            get
            {
                if (ColorMode == (int)uEye.ColorMode.BayerRGBGr8 ||
                 ColorMode == (int)uEye.ColorMode.BayerRGGB12UnpackedInvalid ||
                 ColorMode == (int)uEye.ColorMode.BayerRGGB16UnpackedInvalid)
                {
                    return false;

                }

                return (_autoInfo.AutoAbility & (uint)uEye.AC_AUTOFEATURES.AC_AUTO_WB) != 0;
            }
        }

        /// <summary>
        /// Returns false without a driver call when auto white balance is unavailable. Otherwise it
        /// reads the enable flag with the same 0.1 tolerance.
        /// </summary>
        public bool UseAutoWhiteBalance
        {
            get
            {
                if (!CanUseAutoWhiteBalance)
                {
                    //not supported
                    return false;
                }

                Double pval2 = 0;
                Double pval1 = 0;

                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_GET_ENABLE_AUTO_WHITEBALANCE, ref pval1, ref pval2);
                UEyeError.ThrowExceptionForError(this, ret);


                //0.1 tolerance because of rounding
                return Math.Abs(pval1-1.0) < 0.1;

            }

            set
            {
                // In the setter, an unsupported camera only gets a warning. A value that matches
                // the current state causes no driver call, and any other value writes 1 or 0.
                if (!CanUseAutoWhiteBalance)
                {
                    Log.Video.Warn("UEyeCamera.UseAutoWhiteBalance: not supported");
                    //not supported
                    return;
                }
                if (UseAutoWhiteBalance == value)
                {
                    return;
                }

                Double pval2 = 0;
                Double pval1 = value ? 1 : 0;
                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_SET_ENABLE_AUTO_WHITEBALANCE, ref pval1, ref pval2);
                UEyeError.ThrowExceptionForError(this, ret);

           
            }

        }


        /// <summary>
        /// Reads and writes the auto white-balance gain limits as a pair through one parameter
        /// call, with the minimum in the first slot and the maximum in the second.
        /// </summary>
        public MinMaxValue<int> AutoWhiteBalanceGainRange
        {
            get
            {
                double min = 0, max = 0;

                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_GET_AUTO_WB_GAIN_RANGE, ref min, ref max);
                UEyeError.ThrowExceptionForError(this, ret);

                // The driver's doubles are truncated toward zero when cast to int. For example, a
                // range of 0.0..64.9 becomes 0..64.
                return new MinMaxValue<int>((int)min, (int)max);
            }
            set
            {
                double min = value.Min;
                double max = value.Max;

                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_SET_AUTO_WB_GAIN_RANGE, ref min, ref max);
                UEyeError.ThrowExceptionForError(this, ret);
            }
        }


        /// <summary>
        /// Gets a value indicating whether auto shutter can be changed.
        /// </summary>
        /// <value><c>true</c> if auto shutter can be changed; otherwise, <c>false</c>.</value>
        public bool CanUseAutoShutter
        {
            get
            {
                // Unlike the white-balance checks, no color mode is excluded here. Only the
                // AC_AUTO_SHUTTER bit of the cached auto info counts.
                return (_autoInfo.AutoAbility & (uint)uEye.AC_AUTOFEATURES.AC_AUTO_SHUTTER) != 0;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use auto shutter.
        /// </summary>
        /// <value><c>true</c> if use auto shutter; otherwise, <c>false</c>.</value>
        public bool UseAutoShutter
        {
            get
            {
                if (!CanUseAutoShutter)
                {
                    // not supported
                    return false;
                }

                double pval2 = 0;
                double pval1 = 0;

                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_GET_ENABLE_AUTO_SHUTTER, ref pval1, ref pval2);
                UEyeError.ThrowExceptionForError(this, ret);

                // This getter compares the flag to exactly 1. UseAutoShutterSensor does the same,
                // while the gain, frame-rate and white-balance getters allow a tolerance of 0.1.
                return pval1 == 1;
            }
            set
            {
                if (!CanUseAutoShutter)
                {
                    Log.Video.Warn("UEyeCamera.UseAutoShutter: not supported");
                    // not supported
                    return;
                }
                // The current state is read from the driver first, so an unchanged value causes no
                // write. That read can itself throw through ThrowExceptionForError.
                if (UseAutoShutter == value)
                {
                    return;
                }

                double pval2 = 0;
                double pval1 = value ? 1 : 0;
                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_SET_ENABLE_AUTO_SHUTTER, ref pval1, ref pval2);

                UEyeError.ThrowExceptionForError(this, ret);
            }

        }


        /// <summary>
        /// Gets a value indicating whether the auto shutter sensor can be changed.
        /// </summary>
        /// <value><c>true</c> if auto shutter sensor can be changed; otherwise, <c>false</c>.</value>
        public bool CanUseAutoShutterSensor
        {
            get
            {
                // Tests the AC_AUTO_SHUTTER_SENSOR bit. SetModeValue's "Auto(sensor)" exposure
                // mode only takes effect when this is true.
                return (_autoInfo.AutoAbility & (uint)uEye.AC_AUTOFEATURES.AC_AUTO_SHUTTER_SENSOR) != 0;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use sensor integrated auto shutter.
        /// </summary>
        /// <value><c>true</c> if use auto shutter sensor; otherwise, <c>false</c>.</value>
        public bool UseAutoShutterSensor
        {
            get
            {
                if (!CanUseAutoShutterSensor)
                {
                    // not supported
                    return false;
                }

                double pval2 = 0;
                double pval1 = 0;

                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_GET_ENABLE_AUTO_SHUTTER_SENSOR, ref pval1, ref pval2);
                UEyeError.ThrowExceptionForError(this, ret);

                // The sensor-side shutter flag counts as on only when it equals exactly 1.
                return pval1 == 1;

            }
            set
            {
                if (!CanUseAutoShutterSensor)
                {
                    Log.Video.Warn("UEyeCamera.UseAutoShutterSensor: not supported");
                    // not supported
                    return;
                }
                // As with the other switches, an unsupported camera only gets a warning, and an
                // unchanged value costs one read but no write.
                if (UseAutoShutterSensor == value)
                {
                    return;
                }

                double pval2 = 0;
                double pval1 = value ? 1 : 0;
                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_SET_ENABLE_AUTO_SHUTTER_SENSOR, ref pval1, ref pval2);
                UEyeError.ThrowExceptionForError(this, ret);
            }

        }


        /// <summary>
        /// Gets a value indicating whether the auto frame rate can be changed.
        /// </summary>
        /// <value><c>true</c> if the auto frame rate can be changed; otherwise, <c>false</c>.</value>
        public bool CanUseAutoFrameRate
        {
            get
            {
                // Tests the AC_AUTO_FRAMERATE bit. GetModeValueRange offers "Auto" for frame rate
                // only when this is true.
                return (_autoInfo.AutoAbility & (uint)uEye.AC_AUTOFEATURES.AC_AUTO_FRAMERATE) != 0;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether to use the auto frame rate.
        /// </summary>
        /// <value><c>true</c> if the auto frame rate is used; otherwise, <c>false</c>.</value>
        private bool UseAutoFrameRate
        {
            // Private, so frame-rate auto is changed only through SetModeValue and the property
            // setters in this class.
            get
            {
                if (!CanUseAutoFrameRate)
                {
                    // not supported
                    return false;
                }
                double pval2 = 0;
                double pval1 = 0;

                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_GET_ENABLE_AUTO_FRAMERATE, ref pval1, ref pval2);
                UEyeError.ThrowExceptionForError(this, ret);

                return Math.Abs(pval1-1.0) < 0.1;
            }
            set
            {
                if (!CanUseAutoFrameRate)
                {
                    Log.Video.Warn("UEyeCamera.UseAutoFrameRate: not supported");
                    // not supported
                    return;
                }
                
                // The warning does not block enabling. SetModeValue turns on a shutter auto mode
                // before this switch where it enables both, so the warning does not fire on those
                // paths.
                if (value && !UseAutoShutter && !UseAutoShutterSensor)
                {
                    Log.Video.Warn("UEyeCamera.UseAutoFrameRate: UseAutoShutter/UseAutoShutterSensor must be enabled");
                }

                if (UseAutoFrameRate == value)
                {
                    return;
                }

                double pval1 = value ? 1 : 0;
                double pval2 = 0;
                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_SET_ENABLE_AUTO_FRAMERATE, ref pval1, ref pval2);

                UEyeError.ThrowExceptionForError(this, ret);
            }

        }


        /// <summary>
        /// Gets a value indicating whether the auto frame rate sensor can be changed.
        /// </summary>
        /// <value><c>true</c> if the auto frame rate sensor can be changed; otherwise, <c>false</c>.</value>
        public bool CanUseAutoFrameRateSensor
        {
            get
            {
                return (_autoInfo.AutoAbility & (uint)uEye.AC_AUTOFEATURES.AC_AUTO_FRAMERATE_SENSOR) != 0;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use the auto frame rate sensor.
        /// </summary>
        /// <value><c>true</c> if the auto frame rate sensor is used; otherwise, <c>false</c>.</value>
        private bool UseAutoFrameRateSensor
        {
            get
            {
                // Returns false without a driver call when the camera lacks sensor-side auto frame
                // rate.
                if (!CanUseAutoFrameRateSensor)
                {
                    // not supported
                    return false;
                }

                double pval2 = 0;
                double pval1 = 0;

                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_GET_ENABLE_AUTO_FRAMERATE_SENSOR, ref pval1, ref pval2);
                UEyeError.ThrowExceptionForError(this, ret);

                //0.1 tolerance because of rounding
                return Math.Abs(pval1-1.0) < 0.1;
            }
            set
            {
                if (!CanUseAutoFrameRateSensor)
                {
                    Log.Video.Warn("UEyeCamera.UseAutoFrameRateSensor: not supported");
                    // not supported
                    return;
                }
                // The setter warns and returns on unsupported cameras and skips the write when the
                // state already matches, like the other auto switches.
                if (UseAutoFrameRateSensor == value)
                {
                    return;
                }

                double pval1 = value ? 1 : 0;
                double pval2 = 0;
                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_SET_ENABLE_AUTO_FRAMERATE_SENSOR, ref pval1, ref pval2);

                UEyeError.ThrowExceptionForError(this, ret);
            }

        }

        /// <summary>
        /// Maximum auto shutter speed (μs). -> AutoExpTimeMax
        /// </summary>
        /// <value>The exposure auto max.</value>
        private double AutoShutterMax //UEYE_CAMERA_TIMING_AUTOMAX_SHUTTER
        {
            // The getter returns the value written into the first parameter slot. The second slot
            // is passed but its result is discarded.
            get
            {
                // get maximum value
                double dMaxShutter = 0;
                double dblCurrvalue = 0;
                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_GET_AUTO_SHUTTER_MAX, ref dblCurrvalue, ref dMaxShutter);
                UEyeError.ThrowExceptionForError(this, ret);

                return dblCurrvalue;
            }
            set
            {
                double values1 = 0;
                double values2 = value;

                // The setter sends the new maximum in the first slot and 0 in the second, matching
                // the slot the getter reads.
                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_SET_AUTO_SHUTTER_MAX, ref values2, ref values1);
                UEyeError.ThrowExceptionForError(this, ret);
            }
        }

        /// <summary>
        /// Same slot layout as AutoShutterMax. The getter truncates the driver's double to int, and
        /// the setter widens the int to double.
        /// </summary>
        private int AutoGainMax
        {
            get
            {
                // get maximum value
                double dblGainMax = 0;
                double dblCurrvalue = 0;
                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_GET_AUTO_GAIN_MAX, ref dblCurrvalue, ref dblGainMax);
                UEyeError.ThrowExceptionForError(this, ret);

                return (int)dblCurrvalue;
            }
            set
            {
                double dblGainMax = 0;
                double dblCurrvalue = value;

                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_SET_AUTO_GAIN_MAX, ref dblCurrvalue, ref dblGainMax);
                UEyeError.ThrowExceptionForError(this, ret);
            }
        }

        /// <summary>
        /// One offset call carries both offsets. AutoWhiteBalanceBlueOffset reads the first slot
        /// and this property reads the second, so each setter reads the other offset and passes it
        /// back unchanged alongside the new one.
        /// </summary>
        private int AutoWhiteBalanceRedOffset
        {
            get
            {
                double val1 = 0;
                double val2 = 0;

                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_GET_RED_OFFSET, ref val2, ref val1);
                UEyeError.ThrowExceptionForError(this, ret);

                return (int)val1;
            }
            set
            {
                // The red value goes in the second slot and the current value of
                // AutoWhiteBalanceBlueOffset in the first. That read is one extra driver call
                // before the write.
                double values2 = value;
                double cValue1 = AutoWhiteBalanceBlueOffset;
                 var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_SET_RED_OFFSET, ref cValue1, ref values2);

                 UEyeError.ThrowExceptionForError(this, ret);
            }
        }

        private int AutoWhiteBalanceBlueOffset
        {
            get
            {
                double val1 = 0;
                double val2 = 0;

                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_GET_RED_OFFSET, ref val2, ref val1);
                UEyeError.ThrowExceptionForError(this, ret);

                return (int)val2;
            }
            set
            {
                // Mirror of the red setter: the new value goes in the first slot, and the value
                // AutoWhiteBalanceRedOffset currently reports goes in the second.
                double pval1 = AutoWhiteBalanceRedOffset;
                double pval2 = value;
                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_SET_RED_OFFSET, ref pval2, ref pval1);

                UEyeError.ThrowExceptionForError(this, ret);
            }
        }

        /// <summary>
        /// Gets or sets the master hardware gain.
        /// </summary>
        /// <value>The hardware gain master.</value>
        private int HardwareGainMaster
        {
            get
            {
                // GAIN_MASTER asks for the current master gain instead of setting it. In the
                // setters, -1 is passed for the channels left unchanged.
                var hval = uEye.is_SetHardwareGain(Handle, uEye.GAIN_MASTER, -1, -1, -1);
                return hval;
            }
            set
            {
                // The setter passes the new value as the master gain and -1 for the three color
                // channels.
                var ret = uEye.is_SetHardwareGain(Handle, value, -1, -1, -1);
                UEyeError.ThrowExceptionForError(this, ret);
            }
        }

        /// <summary>
        /// Gets or sets the hardware gain red.
        /// </summary>
        /// <value>The hardware gain red.</value>
        private int HardwareGainRed
        {
            get
            {
                // The 0x8001 selector with the other three arguments set to -1 returns the red
                // channel's value directly. No status check is done.
                return uEye.is_SetHardwareGain(Handle, 0x8001, -1, -1, -1);
            }
            set
            {
                // The warning does not stop the write. The channel gain is still sent and its
                // return code checked even while auto gain is on.
                if (UseAutoGain || UseAutoGainSensor)
                {
                    Log.Video.Warn("UEyeCamera.HardwareGainRed: can not set when UseAutoGain/UseAutoGainSensor is enabled");
                    // auto gain must be disabled
                }

                var ret = uEye.is_SetHardwareGain(Handle, -1, value, -1, -1);
                UEyeError.ThrowExceptionForError(this, ret);
            }
        }

        /// <summary>
        /// Gets or sets the hardware gain green.
        /// </summary>
        /// <value>The hardware gain green.</value>
        private int HardwareGainGreen
        {
            get
            {
                // Green channel read through selector 0x8002. Its setter below follows the same
                // warn-then-write pattern as the red channel.
                return uEye.is_SetHardwareGain(Handle, 0x8002, -1, -1, -1);
            }
            set
            {
                if (UseAutoGain || UseAutoGainSensor)
                {
                    Log.Video.Warn("UEyeCamera.HardwareGainGreen: can not set when UseAutoGain/UseAutoGainSensor is enabled");
                    // auto gain must be disabled
                }

                var ret = uEye.is_SetHardwareGain(Handle, -1, -1, value, -1);
                UEyeError.ThrowExceptionForError(this, ret);
            }
        }

        /// <summary>
        /// Gets or sets the hardware gain blue.
        /// </summary>
        /// <value>The hardware gain blue.</value>
        private int HardwareGainBlue
        {
            get
            {
                // Blue channel read through selector 0x8003. Its setter warns when auto gain is on
                // and then writes anyway.
                return uEye.is_SetHardwareGain(Handle, 0x8003, -1, -1, -1);
            }
            set
            {
                if (UseAutoGain || UseAutoGainSensor)
                {
                    Log.Video.Warn("UEyeCamera.HardwareGainBlue: can not set when UseAutoGain/UseAutoGainSensor is enabled");
                    // auto gain must be disabled
                }

                var ret = uEye.is_SetHardwareGain(Handle, -1, -1, -1, value);
                UEyeError.ThrowExceptionForError(this, ret);
            }
        }

        /// <summary>
        /// The auto-brightness target travels in the first parameter slot for both reads and
        /// writes. SetIntSettingValue clamps it to 0..255 before the setter runs.
        /// </summary>
        private int AutoBrightnessReference
        {
            get
            {
                double val1 = 0;
                double val2 = 0;

                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_GET_AUTO_REFERENCE, ref val2, ref val1);
                UEyeError.ThrowExceptionForError(this, ret);

                return (int)val2;
            }
            set
            {
                double values1 = 0;
                double values2 = (double)value;
                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_SET_AUTO_REFERENCE, ref values2, ref values1 );
                UEyeError.ThrowExceptionForError(this, ret);
            }
        }

        /// <summary>
        /// Unlike UseAutoShutter, this checks neither the capability nor the status code. It
        /// applies a 0.1 tolerance, so a failed call leaves pval1 at 0 and yields false.
        /// </summary>
        public bool isAutoShutterEnabled()
        {
            double pval1 = 0;
            double pval2 = 0;

            uEye.is_SetAutoParameter(Handle, uEye.IS_GET_ENABLE_AUTO_SHUTTER, ref pval1, ref pval2);

            if (Math.Abs(pval1-1.0) < 0.1)
            {
               //0.1 tolerance because of rounding
                return true;
            }
            return false;
        }



        /// <summary>
        /// Gets a value indicating whether auto gain can be changed.
        /// </summary>
        /// <value><c>true</c> if auto gain can be changed; otherwise, <c>false</c>.</value>
        public bool CanUseAutoGain
        {
            get
            {
                // Tests the AC_AUTO_GAIN bit. The hardware-gain channel setters warn when this
                // mode is enabled.
                return (_autoInfo.AutoAbility & (uint)uEye.AC_AUTOFEATURES.AC_AUTO_GAIN) != 0;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use auto gain.
        /// </summary>
        /// <value><c>true</c> if use auto gain; otherwise, <c>false</c>.</value>
        public bool UseAutoGain
        {
            get
            {
                if (!CanUseAutoGain)
                {
                    // not supported
                    return false;
                }

                double pval2 = 0;
                double pval1 = 0;

                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_GET_ENABLE_AUTO_GAIN, ref pval1, ref pval2);
                UEyeError.ThrowExceptionForError(this, ret);

                // The gain flag counts as on within 0.1 of 1.0.
                return Math.Abs(pval1 - 1.0) < 0.1;
            }
            set
            {
                if (!CanUseAutoGain)
                {
                    Log.Video.Warn("UEyeCamera.UseAutoGain: not supported");
                    // not supported
                    return;
                }
                // An unchanged value returns after one driver read. Otherwise 1 or 0 is written
                // and the result checked.
                if (UseAutoGain == value)
                {
                    return;
                }

                double pval2 = 0;
                double pval1 = value ? 1 : 0;
                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_SET_ENABLE_AUTO_GAIN, ref pval1, ref pval2);
                UEyeError.ThrowExceptionForError(this, ret);
            }

        }

        /// <summary>
        /// Gets a value indicating whether auto gain sensor can be changed.
        /// </summary>
        /// <value><c>true</c> if auto gain sensor can be changed; otherwise, <c>false</c>.</value>
        public bool CanUseAutoGainSensor
        {
            get
            {
                // Tests the AC_AUTO_GAIN_SENSOR bit. SetModeValue's exposure "Auto(sensor)"
                // converts an active software auto gain to this mode only if it is available.
                return (_autoInfo.AutoAbility & (uint)uEye.AC_AUTOFEATURES.AC_AUTO_GAIN_SENSOR) != 0;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use sensor integrated auto gain.
        /// </summary>
        /// <value><c>true</c> if use auto gain sensor; otherwise, <c>false</c>.</value>
        public bool UseAutoGainSensor
        {
            get
            {
                if (!CanUseAutoGainSensor)
                {
                    // not supported
                    return false;
                }

                double pval2 = 0;
                double pval1 = 0;

                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_GET_ENABLE_AUTO_GAIN_SENSOR, ref pval1, ref pval2);
                UEyeError.ThrowExceptionForError(this, ret);

                return Math.Abs(pval1-1.0) < 0.1;
            }
            set
            {
                if (!CanUseAutoGainSensor)
                {
                    Log.Video.Warn("UEyeCamera.UseAutoGainSensor: not supported");
                    // not supported
                    return;
                }
                // The setter warns and returns on unsupported cameras and skips a redundant write,
                // like the other auto switches.
                if (UseAutoGainSensor == value)
                {
                    return;
                }

                double pval2 = 0;
                double pval1 = value ? 1 : 0;
                var ret = uEye.is_SetAutoParameter(Handle, uEye.IS_SET_ENABLE_AUTO_GAIN_SENSOR, ref pval1, ref pval2);
                UEyeError.ThrowExceptionForError(this, ret);
            }

        }


        /// <summary>
        /// Any value within 0.1 of 1.0 switches hardware gamma on (mode 1), and every other value
        /// switches it off (mode 0). For example, 0.95 gives 1 and 0.5 gives 0. The raw status is
        /// returned.
        /// </summary>
        public int SetHardwareGamma(double enable)
        {
            var gammaMode = 0;
            gammaMode = Math.Abs(enable - 1.0) < 0.1 ? 1 : 0; //0.1 tolerance because of rounding
            var nRet = uEye.is_SetHardwareGamma(Handle, gammaMode);

            return nRet;
        }

        /// <summary>
        /// Multiplies the pixel clock by a bytes factor and by one of two board-type constants. If
        /// the color converter query fails, the factor stays 0 and so does the result.
        /// </summary>
        public double GetCameraPeakBandwidth()
        {
            // calculate the number of bytes per pixel value
            int byteFactor = 0;
            int bitsPixel = 0, sizex = 0, sizey = 0;
            // The converter's bits-per-pixel decides the factor. Anything but 8 bits gives 1, or 2
            // for packed 12-bit Bayer on a USB_BOARD_10 board. At 8 bits the factor comes from
            // GetBytePerPixel for the current ColorMode.
            if (uEye.is_GetColorConverter(Handle, ColorMode, ref bitsPixel, ref sizex, ref sizey) ==
                (int) uEye.Status.SUCCESS)
            {
                if (bitsPixel != 8)
                {
                    if (ColorMode == (int) uEye.ColorMode.BayerRGGB12Packed && Info.Type == (int) uEye.BoardType.USB_BOARD_10)
                    {
                        byteFactor = 2;
                    }
                    else
                    {
                        byteFactor = 1;
                    }
                }
                else
                {
                    byteFactor = GetBytePerPixel();
                }
            }

            // RGB12S doubles whatever factor was chosen above, including a factor of 0.
            if (ColorMode == (int) uEye.ColorMode.RGB12S)
            {
                byteFactor *= 2;
            }

            // For example, a pixel clock of 30 with factor 1 gives 30 × 1.16 = 34.8 on a
            // USB_BOARD_10 camera and 30 × 1.035 = 31.05 otherwise.
            if (uEye.is_GetCameraType(Handle) == (int) uEye.BoardType.USB_BOARD_10)
            {
                return PixelClock*1.16*byteFactor;
            }
            return PixelClock*1.035*byteFactor;
        }

        /// <summary>
        /// Integer division drops partial bytes. For example, 24 bits gives 3, 15-bit BGR5Packed
        /// gives 1, and 12-bit Bayer also gives 1.
        /// </summary>
        private int GetBytePerPixel()
        {
            var bitsPerPixel = GetBitsPixel();
            return bitsPerPixel/8;
        }

        /// <summary>
        /// Maps the cached ColorMode to bits per pixel, without a driver call. Any mode not listed,
        /// including 0 before a color mode has been set, counts as 8 bits.
        /// </summary>
        public int GetBitsPixel()
        {
            int nRet;
            switch (ColorMode)
            {
                case (int)uEye.ColorMode.RGBA8Packed:
                case (int)uEye.ColorMode.BGRA8UnpackedFlipped:
                case (int)uEye.ColorMode.BGRA8UnpackedInvalid:
                    nRet = 32;
                    break;

                case (int)uEye.ColorMode.RGB8Packed:
                    nRet = 24;
                    break;

                case (int)uEye.ColorMode.BGR565Packed:
                    nRet = 16;
                    break;

                case (int)uEye.ColorMode.BGR5Packed:
                    nRet = 15;
                    break;

                case (int)uEye.ColorMode.YUV422Packed:
                    nRet = 16;
                    break;

                case (int)uEye.ColorMode.BayerRGBGr8:
                case (int)uEye.ColorMode.CbYCrY8Packed:
                case (int) uEye.ColorMode.UYVY8Unpacked:
                    nRet = 8;
                    break;

                case (int) uEye.ColorMode.SensoryCrYCb10Unpacked:
                case (int) uEye.ColorMode.BayerRGGB16UnpackedInvalid:
                    nRet = 16;
                    break;
                case (int)uEye.ColorMode.BayerRGGB12Packed:
                case (int)uEye.ColorMode.BayerRGGB12UnpackedInvalid:
                    nRet = 12;
                    break;

                default:
                    nRet = 8;
                    break;
            }
            return nRet;
        }

        /// <summary>
        /// Reads the current AOI and returns only its width and height. The position is read but
        /// discarded, and the outputs are left unchanged unless the status is SUCCESS.
        /// </summary>
        public unsafe int GetImageSize(ref int xSize, ref int ySize)
        {
            var nRet = 0;
            var nPosX = 0;
            var nPosY = 0;
            var nWidth = 0;
            var nHeight = 0;
            var aoiRect = new uEye.IS_RECT();

            nRet = uEye.is_AOI(Handle, (uint)uEye.Command.IMAGE_AOI, &aoiRect, (uint)Marshal.SizeOf(aoiRect));
            if (nRet == (int)uEye.Status.SUCCESS)
            {
                nPosX = aoiRect.s32X;       // get data from structure
                nPosY = aoiRect.s32Y;
                nWidth = aoiRect.s32Width;
                nHeight = aoiRect.s32Height;
                xSize = nWidth;
                ySize = nHeight;

            }

            return nRet;
        }

        /// <summary>
        /// Returns the frame rate currently set on the camera, through the FrameRate getter.
        /// </summary>
        public double GetCurrentSettingsMaxFps()
        {
            return FrameRate;
        }

        public double GetCurrentFrameRate()
        {
            return CurrentFrameRate;
        }

        /// <summary>
        /// Relies on InitCamera and ExitCamera keeping Handle at 0 whenever no camera is open.
        /// </summary>
        public bool IsOpen()
        {
            return Handle != 0;
        }

        /// <summary>
        /// Returns 1 without touching the driver when a handle is already held. On success the
        /// driver writes the real handle back into hCam, and that value becomes Handle.
        /// </summary>
        public int InitCamera(uint hCam, IntPtr hWnd)
        {
            var nRet = 0;
            if (Handle != 0)
            {
                return 1;
            }

            nRet = uEye.is_InitCamera(ref hCam, hWnd);
            if (nRet == (int) uEye.Status.SUCCESS)
            {
                Handle = hCam;
            }

            return nRet;
        }

        /// <summary>
        /// Returns 1 when nothing is open. Handle is cleared only on a successful exit, so after a
        /// failed exit IsOpen still reports true.
        /// </summary>
        public int ExitCamera()
        {
            var nRet = 0;

            // check if handle is valid
            if (Handle == 0)
            {
                return 1;
            }

            nRet = uEye.is_ExitCamera(Handle);
            if (nRet == (int)uEye.Status.SUCCESS)
            {
                // reset handle
                Handle = 0;
            }

            return nRet;

        }

        /// <summary>
        /// The getter returns the cached value without asking the driver. The setter writes to the
        /// driver first and caches the new mode only after the return code has been checked.
        /// </summary>
        private int ColorMode
        {
            get { return _colorMode; }
            set
            {
               var ret = uEye.is_SetColorMode(Handle, value);
				UEyeError.ThrowExceptionForError(this, ret);
                _colorMode = value;
            }
        }

        /// <summary>
        /// Returns 1 when no camera is open. Otherwise it forwards the error query to the driver
        /// and returns its status.
        /// </summary>
        public int GetError(ref int pErr, IntPtr ppcErr)
        {
            // check if handle is valid
            if (Handle == 0)
            {
                return 1;
            }

            return uEye.is_GetError(Handle, ref pErr, ppcErr);

        }


        /// <summary>
        /// The getter counts boost as on only when the driver answers exactly 1.
        /// </summary>
        public bool UseGainBoost
        {
            get
            {
                return uEye.is_SetGainBoost(Handle, uEye.IS_GET_GAINBOOST) == 1;
                
            }
            set
            {
               //Writing the value IS_SET_GAINBOOST_ON 1 to pParam activates the gain boost. The value "0" deactivates the gain boost.
                var ret = uEye.is_SetGainBoost(Handle, (value ? 1 : 0));
				UEyeError.ThrowExceptionForError(this, ret);
            }

        }

        #region IUEyeConfigurator Members

        /// <summary>
        /// The video source passed to the constructor. LoadSettings reads its SettingsUEye for
        /// every configured value.
        /// </summary>
        public VideoSourceUEye VideoSource
        {
            get { return _videoSource; }
        }

        /// <summary>
        /// Covers only the four color modes this class produces or recognizes. Any other cached
        /// ColorMode throws NotSupportedException instead of guessing a format.
        /// </summary>
        public VideoPixelFormat GetPixelFormat()
        {
            switch (ColorMode)
            {
                case (int)uEye.ColorMode.Mono8:
                    return VideoPixelFormat.Gray8;

                case (int)uEye.ColorMode.BayerRGBGr8:
                    return VideoPixelFormat.Bayer8_RGGB;

                case (int)uEye.ColorMode.RGB8Packed:
                    return VideoPixelFormat.Bgr24;

                case (int)uEye.ColorMode.RGBA8Packed:
                    return VideoPixelFormat.Bgra32;

                default:
                    throw new NotSupportedException("current ColorMode not supported");
            }
        }

        /// <summary>
        /// Each supported mode reports an unflipped layout, and an unknown mode throws, mirroring
        /// GetPixelFormat's case list.
        /// </summary>
        public bool GetPixelFormatFlipped()
        {
            switch (ColorMode)
            {
                case (int)uEye.ColorMode.Mono8:
                    return false;

                case (int)uEye.ColorMode.RGBA8Packed:
                case (int)uEye.ColorMode.RGB8Packed:
                    return false;

                case (int)uEye.ColorMode.BayerRGBGr8:
                    return false;

                default:
                    throw new NotSupportedException("current ColorMode not supported");
            }
        }

        /// <summary>
        /// Sensor-side auto modes are checked before the software ones, so a camera with both flags
        /// on reports "Auto(sensor)". Any exception, including from the driver reads, is logged,
        /// and null is returned.
        /// </summary>
        public string GetModeValue(UEyeModeValueSetting setting)
        {
            lock (_syncRoot)
            {
                try
                {
                    switch (setting)
                    {
                        case UEyeModeValueSetting.ExposureMode:
                            {
                                if (UseAutoShutterSensor)
                                {
                                    return "Auto(sensor)";
                                }
                                    
                                return UseAutoShutter ? "Auto" : "Manual";
                            }

                        case UEyeModeValueSetting.FrameRateMode:
                            {
                                if (UseAutoFrameRateSensor)
                                {
                                    return "Auto(sensor)";
                                }

                                return UseAutoFrameRate ? "Auto" : "Manual";
                            }

                        case UEyeModeValueSetting.MasterGainMode:
                            {
                                if (UseAutoGainSensor)
                                {
                                    return "Auto(sensor)";
                                }

                                return UseAutoGain ? "Auto" : "Manual";
                            }

                        case UEyeModeValueSetting.WhiteBalanceMode:
                            {
                                // White balance only ever reports "Auto" or "Manual".
                                // "Auto(sensor)" is never returned, even when sensor white balance
                                // is enabled.
                                return UseAutoWhiteBalance ? "Auto" : "Manual";
                            }

                        default:
                            throw new ArgumentOutOfRangeException("setting");
                    }
                }
                catch (Exception ex)
                {
                    Log.Video.ErrorFormat("UEyeCamera.GetModeValue({0}) failed: {1}", setting, ex);
                }
                return null;
            }
        }

        /// <summary>
        /// Each list is ordered Auto, Auto(sensor), Manual, with the auto entries present only when
        /// the cached capability bits allow. "Manual" is always present, so the list is never
        /// empty. This method does not catch exceptions.
        /// </summary>
        public ReadOnlyCollection<string> GetModeValueRange(UEyeModeValueSetting setting)
        {
            lock (_syncRoot)
            {
                switch (setting)
                {
                    case UEyeModeValueSetting.ExposureMode:
                        List<string> exposureModes = new List<string>();
                        if (CanUseAutoShutter)
                        {
                            exposureModes.Add("Auto");
                        }
                        if (CanUseAutoShutterSensor)
                        {
                            exposureModes.Add("Auto(sensor)");
                        }
                        exposureModes.Add("Manual");

                        return exposureModes.AsReadOnly();

                    case UEyeModeValueSetting.FrameRateMode:
                        List<string> frameRateModes = new List<string>();
                        if (CanUseAutoFrameRate)
                        {
                            frameRateModes.Add("Auto");
                        }
                        
                        if (CanUseAutoFrameRateSensor)
                        {
                            frameRateModes.Add("Auto(sensor)");
                        }


                        frameRateModes.Add("Manual");

                        return frameRateModes.AsReadOnly();

                    case UEyeModeValueSetting.MasterGainMode:
                        List<string> gainModes = new List<string>();
                        if (CanUseAutoGain)
                        {
                            gainModes.Add("Auto");
                        }
                        if (CanUseAutoGainSensor)
                        {
                            gainModes.Add("Auto(sensor)");
                        }
                        gainModes.Add("Manual");
                        return gainModes.AsReadOnly();

                    case UEyeModeValueSetting.WhiteBalanceMode:
                        List<string> whiteBalanceModes = new List<string>();
                        if (CanUseAutoWhiteBalance)
                        {
                            whiteBalanceModes.Add("Auto");
                        }

                        if (CanUseAutoWhiteBalanceSensor)
                        {
                            whiteBalanceModes.Add("Auto(sensor)");
                        }

                        whiteBalanceModes.Add("Manual");
                        return whiteBalanceModes.AsReadOnly();

                    default:
                        throw new ArgumentOutOfRangeException("setting");
                }
            }
        }

        /// <summary>
        /// Each mode string switches several auto flags in a fixed order, because frame-rate auto
        /// depends on shutter auto and the gain and frame-rate autos exclude each other. Unknown
        /// strings change nothing. The first exception aborts the sequence, is logged, and leaves
        /// the earlier switches in place.
        /// </summary>
        public void SetModeValue(UEyeModeValueSetting setting, string value)
        {
            lock (_syncRoot)
            {
                try
                {
                    switch (setting)
                    {
                        case UEyeModeValueSetting.ExposureMode:
                            switch (value)
                            {
                                case "Auto":
                                        // Sensor auto frame rate is carried over to software auto
                                        // frame rate. For example, with frame-rate sensor auto on:
                                        // it is turned off, shutter sensor off, shutter auto on,
                                        // then frame-rate auto on. The shutter is on before the
                                        // frame rate is enabled.
                                        var auto = UseAutoFrameRateSensor;
                                        if (auto)
                                        {
                                            UseAutoFrameRateSensor = false;
                                        }
                                        UseAutoShutterSensor = false;
                                        UseAutoShutter = true;

                                        if (auto)
                                        {
                                            UseAutoFrameRate = true;
                                        }
                                    break;

                                case "Auto(sensor)":
                                        // Active software auto frame rate and auto gain move to
                                        // their sensor versions, then the shutter moves from
                                        // software to sensor auto. If a sensor mode is
                                        // unsupported, its setter only warns, and that feature
                                        // ends up off.
                                        if (UseAutoFrameRate)
                                        {
                                            UseAutoFrameRate = false;
                                            UseAutoFrameRateSensor = true;
                                        }
                                        if (UseAutoGain)
                                        {
                                            UseAutoGain = false;
                                            UseAutoGainSensor = true;
                                        }
                                    UseAutoShutter = false;
                                    UseAutoShutterSensor = true;
                                    break;

                                case "Manual":
                                    // Both frame-rate autos go off before the shutter autos, so no
                                    // frame-rate auto stays enabled while no shutter auto is on.
                                    UseAutoFrameRate = false;
                                    UseAutoFrameRateSensor = false;
                                    UseAutoShutterSensor = false;
                                    UseAutoShutter = false;
                                    break;
                            }
                            break;

                        case UEyeModeValueSetting.FrameRateMode:
                            switch (value)
                            {
                                case "Auto":
                                    // Auto frame rate excludes both gain autos and needs the
                                    // software shutter auto. So gain is switched off and the
                                    // shutter turned on before UseAutoFrameRate is enabled last.
                                    UseAutoGain = false;
                                    UseAutoGainSensor = false;
                                    UseAutoShutterSensor = false;
                                    UseAutoShutter = true;

                                    UseAutoFrameRateSensor = false;
                                    UseAutoFrameRate = true;

                                    break;

                                case "Auto(sensor)":
                                    // Same exclusions as "Auto", but the sensor shutter and sensor
                                    // frame rate are enabled together at the end, after every
                                    // software counterpart is off.
                                    UseAutoGain = false;
                                    UseAutoGainSensor = false;
                                    UseAutoFrameRate = false;
                                    UseAutoShutter = false;

                                    UseAutoShutterSensor = true;
                                    UseAutoFrameRateSensor = true;
                                    break;

                                case "Manual":
                                    // Only the frame-rate autos are switched off. The shutter and
                                    // gain modes keep their current state.
                                    UseAutoFrameRateSensor = false;
                                    UseAutoFrameRate = false;
                                    break;
                            }
                            break;

                        case UEyeModeValueSetting.MasterGainMode:
                            switch (value)
                            {
                                case "Auto":
                                    // Auto gain excludes auto frame rate, so both frame-rate autos
                                    // go off before either gain mode is enabled. The gain
                                    // "Auto(sensor)" case below follows the same order.
                                    UseAutoFrameRate = false;
                                    UseAutoFrameRateSensor = false;
                                    UseAutoGainSensor = false;
                                    UseAutoGain = true;
                                    break;

                                case "Auto(sensor)":
                                    UseAutoFrameRate = false;
                                    UseAutoFrameRateSensor = false;
                                    UseAutoGain = false;
                                    UseAutoGainSensor = true;
                                    break;

                                case "Manual":
                                    UseAutoGainSensor = false;
                                    UseAutoGain = false;
                                    break;
                            }
                            break;

                        case UEyeModeValueSetting.WhiteBalanceMode:
                            switch (value)
                            {
                                // The other white-balance mode is turned off before this one is
                                // turned on, so the two are never enabled together.
                                case "Auto":
                                    UseAutoWhiteBalanceSensor = false;
                                    UseAutoWhiteBalance = true;
                                    break;

                                case "Auto(sensor)":
                                    UseAutoWhiteBalance = false;
                                    UseAutoWhiteBalanceSensor = true;
                                    break;

                                case "Manual":
                                    UseAutoWhiteBalanceSensor = false;
                                    UseAutoWhiteBalance = false;
                                    break;
                            }
                            break;

                        default:
                            throw new ArgumentOutOfRangeException("setting");
                    }
                }
                catch (Exception ex)
                {
                    Log.Video.ErrorFormat("UEyeCamera.SetModeValue({0}) failed: {1}", setting, ex);
                }
            }
        }


        /// <summary>
        /// Frame-time limits are inverted into rates. For example, frame times of 0.01 s to 1 s
        /// give a maximum of 100 fps and a minimum of 1 fps. The division runs even when the driver
        /// call fails, and its status is returned afterwards.
        /// </summary>
        public int GetFrameRateRange(ref double min, ref double max, ref double minInc)
        {
            // Note: "minimum" frame rate is the longest time between two frames, i.e. in ms.

            if (Handle == 0)
            {
                return 1;
            }

            double dblFrameTimeMin = 1;
            double dblFrameTimeMax = 1;
            double dblFrameTimeInc = 1;


            int nRet = uEye.is_GetFrameTimeRange(Handle, ref dblFrameTimeMin, ref dblFrameTimeMax, ref dblFrameTimeInc);
            max = 1d / dblFrameTimeMin;
            min = 1d / dblFrameTimeMax;
            minInc = 1d / (min + dblFrameTimeInc);
            return nRet;
        }


        /// <summary>
        /// Returns 0,0,0 for minimum, maximum and increment when the lookup fails or the setting is
        /// unknown. The error is logged, not thrown, so callers receive a usable but empty range.
        /// </summary>
        public MinMaxIncValue<double> GetDoubleSettingRange(UEyeDoubleSettingValue setting)
        {
            lock (_syncRoot)
            {
                double min, max, inc;
                min = 0;
                max = 0;
                inc = 0;

                try
                {
                    switch (setting)
                    {
                        case UEyeDoubleSettingValue.ExposureValue:
                        case UEyeDoubleSettingValue.ExposureAutoMax:
                            // Both exposure settings share one range: the fine-increment range
                            // when the camera supports it, otherwise the standard exposure range.
                            if (this.IsFineExposureControlSupported)
                            {
                                var nRet = this.GetExposureFineIncrementRange(ref min, ref max, ref inc);
                                UEyeError.ThrowExceptionForError(this, nRet);
                            }
                            else
                            {
                                var nRet = this.GetExposureRange(ref min, ref max, ref inc);
                                UEyeError.ThrowExceptionForError(this, nRet);   
                            }
                            break;

                        case UEyeDoubleSettingValue.FrameRateValue:
                            var nRet2= this.GetFrameRateRange(ref min, ref max, ref inc);
                            UEyeError.ThrowExceptionForError(this, nRet2);
                            break;

                        default:
                            throw new ArgumentOutOfRangeException("setting");
                    }
                }
                catch (Exception ex)
                {
                    Log.Video.ErrorFormat("UEyeCamera.GetDoubleSettingRange({0}) failed: {1}", setting, ex);
                }

                return new MinMaxIncValue<double>(min, max, inc);
            }
        }

        /// <summary>
        /// The value is clamped to the driver range before the switch. The range lookup and the
        /// clamp run outside this method's try block, but the lookup catches its own errors.
        /// </summary>
        public void SetDoubleSettingValue(UEyeDoubleSettingValue setting, double value)
        {
            lock (_syncRoot)
            {
                if (_videoSource.SettingsUEye.LogProperties)
                {
                    Log.Video.Info("UEyeCamera.SetDoubleSettingValue: " + setting + " " + value);
                }

                var range = GetDoubleSettingRange(setting);
                // If the range lookup failed, min and max are both 0, and that range is what the
                // value is clamped against.
                value = MathUtils.Clamp(range.Min, value, range.Max);

                try
                {
                    switch (setting)
                    {
                        case UEyeDoubleSettingValue.FrameRateValue:
                            this.FrameRate = value;
                            break;

                        case UEyeDoubleSettingValue.ExposureValue:
                            this.ExposureTime = value;
                            break;

                        case UEyeDoubleSettingValue.ExposureAutoMax:
                            // Setting the auto-exposure maximum switches the frame rate mode to
                            // Manual while writing and then restores the previous frame rate
                            // mode. It also turns auto shutter off while writing and then
                            // restores the previous auto shutter state.
                            var frameRateMode = GetModeValue(UEyeModeValueSetting.FrameRateMode);
                            // GetModeValue returns null when it fails. The restore call at the end
                            // then matches no mode string and leaves the frame rate in Manual.
                            SetModeValue(UEyeModeValueSetting.FrameRateMode, "Manual");
                            var b = UseAutoShutter;
                            UseAutoShutter = false;
                            AutoShutterMax = value;
                            UseAutoShutter = b;
                            SetModeValue(UEyeModeValueSetting.FrameRateMode, frameRateMode);
                            break;

                        default:
                            throw new ArgumentOutOfRangeException("setting");
                    }
                }
                catch (Exception ex)
                {
                    Log.Video.ErrorFormat("UEyeCamera.SetDoubleSettingValue({0}) failed: {1}", setting, ex);
                }
                // Stamped whether the write succeeded or only logged an error.
                LastTimeSettingChanged = DateTime.Now;
            }
        }

        /// <summary>
        /// Returns 0 after logging when the read fails or the setting is unknown, so a real 0 and a
        /// failure look the same to callers.
        /// </summary>
        public double GetDoubleSettingValue(UEyeDoubleSettingValue setting)
        {
            lock (_syncRoot)
            {
                try
                {
                    switch (setting)
                    {
                        case UEyeDoubleSettingValue.FrameRateValue:
                            return FrameRate;

                        case UEyeDoubleSettingValue.ExposureValue:
                            return ExposureTime;

                        case UEyeDoubleSettingValue.ExposureAutoMax:
                            return AutoShutterMax;

                        default:
                            throw new ArgumentOutOfRangeException("setting");
                    }
                }
                catch (Exception ex)
                {
                    Log.Video.ErrorFormat("UEyeCamera.GetDoubleSettingValue({0}) failed: {1}", setting, ex);
                }
                return 0d;
            }
        }

        /// <summary>
        /// Pixel clock and edge enhancement ranges come from the driver, the white-balance gain
        /// range from the auto parameters, and the rest are fixed. Failures are logged and leave
        /// 0,0,0.
        /// </summary>
        public MinMaxIncValue<int> GetIntSettingRange(UEyeIntValueSetting setting)
        {
            lock (_syncRoot)
            {
                int min, max, inc;
                min = 0;
                max = 0;
                inc = 0;

                try
                {
                    switch (setting)
                    {
                        case UEyeIntValueSetting.PixelClockValue:
                            uint min2 = 0;
                            uint max2 = 0;
                            uint inc2 = 0;
                            // The status of the pixel clock range query is not checked. On failure
                            // the locals stay 0, which makes the range 0..0.
                            this.GetPixelClockRange(ref min2, ref max2, ref inc2);
                            min = (int) min2;
                            max = (int) max2;
                            inc = (int) inc2;
                            break;

                        case UEyeIntValueSetting.MasterGainValue:
                            // Master gain and the three channel gains use a fixed 0..100 range,
                            // auto reference 0..255, and the white-balance offsets -50..50, all in
                            // steps of 1.
                            min = 0;
                            max = 100;
                            inc = 1;
                            break;

                        case UEyeIntValueSetting.AutoWhiteBalanceGainMin:
                        case UEyeIntValueSetting.AutoWhiteBalanceGainMax:
                            var range = AutoWhiteBalanceGainRange;
                            min = range.Min;
                            max = range.Max;
                            inc = 1;
                            break;

                        case UEyeIntValueSetting.AutoReference:
                            min = 0;
                            max = 255;
                            inc = 1;
                            break;

                        case UEyeIntValueSetting.AutoWhiteBalanceRedOffset:
                        case  UEyeIntValueSetting.AutoWhiteBalanceBlueOffset:
                            min = -50;
                            max = 50;
                            inc = 1;
                            break;

                        case UEyeIntValueSetting.WhiteBalanceColorGainRedValue:
                        case UEyeIntValueSetting.WhiteBalanceColorGainGreenValue:
                        case UEyeIntValueSetting.WhiteBalanceColorGainBlueValue:
                            min = 0;
                            max = 100;
                            inc = 1;
                            break;

                        case UEyeIntValueSetting.EdgeEnhancement:
                            // Without support, the range is pinned to 0..0 and the driver is not
                            // asked.
                            if (!IsEdgeEnhancementSupported)
                            {
                                min = max = inc = 0;
                            }
                            else
                            {
                                uint min3 = 0;
                                uint max3 = 0;
                                uint inc3 = 0;

                                this.GetEdgeEnhancementRange(ref min3, ref max3, ref inc3);
                                min = (int) min3;
                                max = (int) max3;
                                inc = (int) inc3;
                            }
                            break;

                        default:
                            throw new ArgumentOutOfRangeException("setting");
                    }
                }
                catch (Exception ex)
                {
                    Log.Video.ErrorFormat("UEyeCamera.GetIntSettingRange({0}) failed: {1}", setting, ex);
                }

                return new MinMaxIncValue<int>(min, max, inc);
            }
        }

        /// <summary>
        /// The logged value is the one requested, before clamping. The clamp and the write both run
        /// inside the try, so a failure anywhere is logged with that same value.
        /// </summary>
        public void SetIntSettingValue(UEyeIntValueSetting setting, int value)
        {
            lock (_syncRoot)
            {
                if (_videoSource.SettingsUEye.LogProperties)
                {
                    Log.Video.Info("UEyeCamera.SetIntSettingValue: " + setting + " " + value);
                }

                try
                {
                    var range = GetIntSettingRange(setting);
                    // For example, a master gain of 150 against the fixed 0..100 range is written
                    // as 100, and an offset of -70 becomes -50.
                    value = MathUtils.Clamp(range.Min, value, range.Max);

                    switch (setting)
                    {
                        case UEyeIntValueSetting.PixelClockValue:
                            this.PixelClock = value;
                            break;

                        case UEyeIntValueSetting.MasterGainValue:
                            // Master gain is written directly, with -1 for the three channels, the
                            // same call the HardwareGainMaster setter makes.
                            var nRet = uEye.is_SetHardwareGain(Handle, value, -1, -1, -1);
                            UEyeError.ThrowExceptionForError(this, nRet);
                            break;

                        case UEyeIntValueSetting.WhiteBalanceColorGainRedValue:
                            this.HardwareGainRed = value;
                            break;

                        case UEyeIntValueSetting.WhiteBalanceColorGainGreenValue:
                            this.HardwareGainGreen = value;
                            break;

                        case UEyeIntValueSetting.WhiteBalanceColorGainBlueValue:
                            this.HardwareGainBlue = value;
                            break;

                        case UEyeIntValueSetting.AutoWhiteBalanceGainMax:
                            // Only the maximum is replaced. The current minimum is read back from
                            // the driver so the pair can be written in one call.
                            this.AutoWhiteBalanceGainRange = new MinMaxValue<int>(AutoWhiteBalanceGainRange.Min, value);
                            break;

                        case UEyeIntValueSetting.AutoReference:
                            this.AutoBrightnessReference = value;
                            break;

                        case UEyeIntValueSetting.AutoWhiteBalanceBlueOffset:
                            AutoWhiteBalanceBlueOffset = value;
                            break;

                        case UEyeIntValueSetting.AutoWhiteBalanceRedOffset:
                            AutoWhiteBalanceRedOffset = value;
                            break;

                        case UEyeIntValueSetting.EdgeEnhancement:
                            EdgeEnhancement = (uint)value;
                            break;

                        default:
                            throw new ArgumentOutOfRangeException("setting");
                    }
                }
                catch (Exception ex)
                {
                    Log.Video.ErrorFormat("UEyeCamera.SetIntSettingValue({0}, {1}) failed: {2}", setting, value, ex);
                }
                // As in the double setter, the timestamp moves even when the switch threw and the
                // error was only logged.
                LastTimeSettingChanged = DateTime.Now;
            }
        }

        /// <summary>
        /// Failures and unknown settings are logged and yield 0. Most cases return directly from
        /// inside the try, and only pixel clock and master gain pass through the local value.
        /// </summary>
        public int GetIntSettingValue(UEyeIntValueSetting setting)
        {
            lock (_syncRoot)
            {
                try
                {
                    int value = 0;
                    switch (setting)
                    {
                        case UEyeIntValueSetting.PixelClockValue:
                            value = this.PixelClock;
                            break;

                        case UEyeIntValueSetting.MasterGainValue:
                            // Reads master gain through the GAIN_MASTER selector, like
                            // HardwareGainMaster, without a status check.
                            value = uEye.is_SetHardwareGain(Handle, uEye.GAIN_MASTER, -1, -1, -1);
                            break;

                        case UEyeIntValueSetting.AutoReference:
                            return AutoBrightnessReference;

                        case UEyeIntValueSetting.AutoWhiteBalanceBlueOffset:
                            return AutoWhiteBalanceBlueOffset;

                        case UEyeIntValueSetting.AutoWhiteBalanceRedOffset:
                            return AutoWhiteBalanceRedOffset;

                        case UEyeIntValueSetting.AutoWhiteBalanceGainMin:
                        case UEyeIntValueSetting.AutoWhiteBalanceGainMax:
                            // Both white-balance gain limits read as 0 here. Their real values are
                            // only available through GetIntSettingRange.
                            return 0;

                        case UEyeIntValueSetting.WhiteBalanceColorGainRedValue:
                            return HardwareGainRed;

                        case UEyeIntValueSetting.WhiteBalanceColorGainGreenValue:
                            return HardwareGainGreen;

                        case UEyeIntValueSetting.WhiteBalanceColorGainBlueValue:
                            return HardwareGainBlue;

                        case UEyeIntValueSetting.EdgeEnhancement:
                            return (int) EdgeEnhancement;

                        default:
                            throw new ArgumentOutOfRangeException("setting");
                    }

                    return value;
                }
                catch (Exception ex)
                {
                    Log.Video.ErrorFormat("UEyeCamera.GetIntSettingValue({0}) failed: {1}", setting, ex);
                }
                return 0;
            }
        }


        /// <summary>
        /// Only the pixel-clock auto-calculation action is known, and any other value is logged as
        /// out of range. This method takes no lock itself, but the two setters it calls each lock.
        /// </summary>
        public void StartAction(UEyeActionSetting action)
        {
            try
            {
                if (action == UEyeActionSetting.StartPixelClockAutoCalculation)
                {
                    int dwPixelClock = 0;
                    double dFrameRate = 0;
                    // The driver proposes a pixel clock and frame rate from the mode and limit
                    // arguments, 0 and 4000. A failing status is thrown and then caught below.
                    var nRet = uEye.is_SetOptimalCameraTiming(Handle, 0 , 4000 ,ref dwPixelClock, ref dFrameRate);

                    UEyeError.ThrowExceptionForError(this, nRet);
                    
                    // Both results go through the normal setters, so they are clamped, logged when
                    // LogProperties is set, and timestamped. The pixel clock setter also turns off
                    // auto shutter before the frame rate is applied.
                    SetIntSettingValue(UEyeIntValueSetting.PixelClockValue, dwPixelClock);
                    SetDoubleSettingValue(UEyeDoubleSettingValue.FrameRateValue,dFrameRate);
                }
                else
                {
                    throw new ArgumentOutOfRangeException("action");
                }
            }
            catch (Exception ex)
            {
                Log.Video.ErrorFormat("UEyeCamera.StartAction({0}) failed:\n{1}", action, ex);
            }
        }

        #endregion
    }
}
