/*
 * Opens one uEye camera through the IuEye interop layer and exposes its settings as properties and
 * as enum-keyed get, set and range methods. These settings include exposure, frame rate, gain,
 * white balance, pixel clock, edge enhancement, area of interest and pixel format. The constructor
 * initialises the camera from the device id the connectivity service reports, reads sensor, board
 * and auto-feature information once, then calls LoadSettings, and disposes the handle if any step
 * throws. Most property getters and setters call the native API directly and turn non-zero status
 * codes into exceptions through UEyeError. The Set*Value methods take _syncRoot, clamp the value
 * into the range from the matching Get*Range method, route it to a property and stamp
 * LastTimeSettingChanged. The mode strings "Auto", "Auto(sensor)" and "Manual" map onto pairs of
 * host-side and sensor-side automatic controls, and _colorMode caches the camera's color mode for
 * the pixel-format and byte-size calculations.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using DynamicData.Kernel;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.IDS.Error;
using MelraLin.Video.IDS.Interop;
using static MelraLin.Video.IDS.Interop.uEye;
using Vanara.PInvoke;
using Log = MotionCatalyst.Logging.Log;
using NativeImageSize = MelraLin.Video.Core.NativeImageSize;
using Lock = System.Threading.Lock;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;
namespace MelraLin.Video.IDS
{
    public sealed partial class UEyeCameraOpenScope : ICameraOpenScope, IUEyeConfigurator, IDisposable
    {
        /// <summary>
        /// Capability bits read once by is_GetAutoInfo in the constructor. Each CanUse* property
        /// tests one AC_* flag in AutoAbility, and the matching Use* getter returns false, or its
        /// setter warns and returns, when that flag is clear.
        /// </summary>
        private readonly UEYE_AUTO_INFO _autoInfo;
        /// <summary>
        /// Cached camera color mode. The ColorMode setter writes it after is_SetColorMode succeeds,
        /// and GetAvailablePixelFormats resets it after probing. GetBitsPixel, GetPixelFormat and
        /// the white-balance capability checks read this cache instead of asking the camera.
        /// </summary>
        private int _colorMode;

        /// <summary>
        /// Native camera handle owned by this instance. The constructor disposes it when any step
        /// after its creation throws, and Dispose(true) disposes it later.
        /// </summary>
        private readonly CameraHandle _handle;
        private bool _isDisposed;
        /// <summary>
        /// Three-state cache for the fine-exposure capability: null until a caps query succeeds,
        /// after which the stored answer is returned without another native call.
        /// </summary>
        private bool? _isFineExposureControlSupported;
        /// <summary>
        /// Pixel-clock minimum, maximum, increment and list, read by GetIntSettingRange and
        /// SetIntSettingValue. When the list is not null, it supplies the discrete clock value that
        /// a requested value is moved to.
        /// </summary>
        private uint _pixelClockInc;
        private int[] _pixelClockList;
        private uint _pixelClockMax;
        private uint _pixelClockMin;
        /// <summary>
        /// Sensor description read once in the constructor. Its maximum width and height bound the
        /// region ranges and the SetAoiSize fallback. Its color-mode family chooses the formats
        /// GetAvailablePixelFormats probes, and its upper-left Bayer pixel chooses the Bayer order
        /// of returned formats.
        /// </summary>
        private readonly SENSORINFO _sensorInfo;
        private readonly IuEye _api;
        private readonly BOARDINFO _camInfo;
        private readonly VideoSourceUEye _videoSource;

        public unsafe UEyeCameraOpenScope(VideoSourceUEye videoSource, IuEye api, HardwareSystemConnectivityServiceVideoUEye connectivityService)
        {
            // videoSource is checked before api, so a call with both null reports the video
            // source.
            ArgumentNullException.ThrowIfNull(videoSource, nameof(videoSource));
            _api = api ?? throw new ArgumentNullException(nameof(api));
            _videoSource = videoSource;
            var cameraSerial = videoSource.Identifier;
            // Without camera info there is no device id to open, so the camera serial is attached
            // to the exception data before throwing.
            var cameraInfo = connectivityService.GetCameraInfo(videoSource);
            if (!cameraInfo.HasValue)
            {
                throw new ArgumentException("Camera not found", nameof(videoSource)).AddData(cameraSerial, nameof(cameraSerial));
            }
            // The device id reported by the connectivity service is combined with the
            // IS_USE_DEVICE_ID flag before being handed to is_InitCamera.
            uint deviceId = cameraInfo.Value.dwDeviceID | uEye.IS_USE_DEVICE_ID;
            // deviceId is passed by address and afterwards read back as the handle value, so
            // whatever the native call leaves in that variable becomes the camera handle.
            var cameraInitResult = _api.is_InitCamera(&deviceId, HWND.NULL);
            // The handle object is created whether or not init succeeded, with the success flag
            // passed along, so the catch block below always has an object to dispose.
            _handle = new CameraHandle(_api, (IntPtr)deviceId, (cameraInitResult == 0));
            try
            {
                // An init failure is marked with IsDeviceOpenFailure, while the query failures
                // that follow are raised with InternalError_GetValueFailed instead.
                if (cameraInitResult != 0)
                    throw new VideoExceptionUEye(cameraInitResult, "InitCamera failed: " + UEyeError.GetErrorText(_api, cameraInitResult))
                    {
                        IsDeviceOpenFailure = true
                    };
                // The three info structs are filled by ref in the order sensor, board, auto. Each
                // status is checked before the next call, so a failure in any of them stops
                // construction at that point.
                _sensorInfo = new SENSORINFO();
                cameraInitResult = _api.is_GetSensorInfo(Handle, ref _sensorInfo);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_GetSensorInfo), cameraInitResult);
                _camInfo = new BOARDINFO();
                cameraInitResult = _api.is_GetCameraInfo(Handle, ref _camInfo);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_GetCameraInfo), cameraInitResult);
                _autoInfo = new UEYE_AUTO_INFO();
                cameraInitResult = _api.is_GetAutoInfo(Handle, ref _autoInfo);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_GetAutoInfo), cameraInitResult);
                // LoadSettings runs only after all three info queries have succeeded and receives
                // the open handle.
                LoadSettings(Handle);
            }
            catch
            {
                // Any exception in the try block, including the init failure, disposes the handle
                // before rethrowing, because a constructor that throws leaves no object on which a
                // caller could call Dispose.
                _handle.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Stamped with DateTime.Now at the end of SetDoubleSettingValue and SetIntSettingValue,
        /// even when the chosen branch skipped the camera write, for example while an automatic
        /// shutter blocks exposure changes.
        /// </summary>
        public DateTime LastTimeSettingChanged { get; private set; }

        /// <summary>
        /// handle of camera.
        /// </summary>
        public CameraHandle Handle => _handle;

        /// <summary>
        /// Returns the handles image size and pixel format.
        /// </summary>
        public unsafe NativeImageSize ImageSize
        {
            get
            {
                // The AOI size is queried from the camera on every read, and a failed query
                // throws. The pixel format comes from GetPixelFormat, which works from the cached
                // color mode.
                var rectAOI = new IS_SIZE_2D();
                int CheckResult = _api.is_AOI(Handle, uEye.IS_AOI_IMAGE_GET_SIZE, &rectAOI,
                    (uint)Marshal.SizeOf(rectAOI));
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_AOI), CheckResult);
                return new NativeImageSize(new Size(rectAOI.s32Width, rectAOI.s32Height), GetPixelFormat(), 1);
            }
        }

        public bool UseGainBoost
        {
            // The getter compares the raw return value without a status check, so any value other
            // than IS_SET_GAINBOOST_ON, an error code included, reads as false.
            get => _api.is_SetGainBoost(Handle, uEye.IS_GET_GAINBOOST) == uEye.IS_SET_GAINBOOST_ON;
            set
            {
                // A rejected gain-boost change throws through UEyeError.
                var status = _api.is_SetGainBoost(Handle, value ? uEye.IS_SET_GAINBOOST_ON : uEye.IS_SET_GAINBOOST_OFF);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_SetGainBoost), status);
            }
        }

        /// <summary>
        /// The getter returns only the cache and never queries the camera. The setter writes to the
        /// camera first and updates the cache only after success, so a rejected mode leaves the
        /// cached value unchanged.
        /// </summary>
        int ColorMode
        {
            get => _colorMode;
            set
            {
                var result = _api.is_SetColorMode(Handle, value);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_SetColorMode), result);
                _colorMode = value;
            }
        }

        /// <summary>
        /// Byte count of the current image
        /// </summary>
        public unsafe int FrameSize
        {
            get
            {
                // Width times height times bytes per pixel from GetBitsPixel. For example, a 640 x
                // 480 Mono8 image gives 307200 x 1 = 307200 bytes, and Mono12 at the same size
                // gives 307200 x 2 = 614400 bytes.
                var rectAOI = new IS_SIZE_2D();
                int result = _api.is_AOI(Handle, uEye.IS_AOI_IMAGE_GET_SIZE, &rectAOI,(uint) Marshal.SizeOf(rectAOI));
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_AOI), result);
                int nBytePerPix = GetBytePerPixel();
                if ((rectAOI.s32Width * rectAOI.s32Height) % nBytePerPix != 0)
                {
                    nBytePerPix += 1;
                }

                return rectAOI.s32Width * rectAOI.s32Height * nBytePerPix;
            }
        }

        /// <summary>
        /// contains information about the camera.
        /// </summary>
        public BOARDINFO Info => _camInfo;

        public bool IsFineExposureControlSupported
        {
            get
            {
                // Once a caps query has succeeded, its answer is returned without another native
                // call.
                if (_isFineExposureControlSupported is { } value)
                {
                    return value;
                }

                var supportedValue = (uint)0;
                unsafe
                {
                    // The camera writes its exposure capability word into supportedValue. Its size
                    // is passed as the byte count of one uint.
                    var CheckResult = _api.is_Exposure(Handle, uEye.IS_EXPOSURE_CMD_GET_CAPS, &supportedValue, (uint) Marshal.SizeOf(supportedValue));

                    // Only a successful query is cached. On failure the property returns false,
                    // and the next read queries the camera again.
                    if (CheckResult == 0)
                    {
                        // Bit 0x02 of the caps word decides support. When it is set,
                        // GetDoubleSettingRange uses the fine-increment range instead of the
                        // normal exposure range for both exposure settings.
                        _isFineExposureControlSupported = (supportedValue & 0x02) == 0x02;
                    }
                }

                return _isFineExposureControlSupported ?? false;
            }
        }



        /// <summary>
        /// Support is judged from the cached color mode alone: every mode except packed BGR565
        /// counts as supported.
        /// </summary>
        public bool IsEdgeEnhancementSupported => ColorMode != uEye.IS_CM_BGR565_PACKED;


        public unsafe uint EdgeEnhancement
        {
            get
            {
                uint value;
                // The GET command writes the current strength into value, and a failing status
                // throws before the value is returned.
                int result = _api.is_EdgeEnhancement(Handle, uEye.IS_EDGE_EN_CMD_GET, &value, (uint) Marshal.SizeOf(value));
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_EdgeEnhancement), result);
                return value;
            }
            set
            {
                // The setter passes the address of its own value parameter, so the uint written is
                // exactly the requested strength.
                int result = _api.is_EdgeEnhancement(Handle, uEye.IS_EDGE_EN_CMD_SET, &value, (uint) Marshal.SizeOf(value));
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_EdgeEnhancement), result);
            }
        }

        public unsafe int AvailableHotPixelModes
        {
            get
            {
                int available = 0;
                // The camera fills available with the hot-pixel correction modes it supports, and
                // a failing status throws.
                int result = _api.is_HotPixel(Handle, uEye.IS_HOTPIXEL_GET_SUPPORTED_CORRECTION_MODES, &available, (uint) Marshal.SizeOf(available));
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_HotPixel), result);
                return available;
            }
        }


        public unsafe double ExposureTime
        {
            get
            {
                double exposureTime = 0;
                // The exposure is read as a double, and a failed query throws rather than
                // returning the zero the local starts with.
                int result = _api.is_Exposure(Handle, uEye.IS_EXPOSURE_CMD_GET_EXPOSURE, &exposureTime, (uint) Marshal.SizeOf(exposureTime));
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_Exposure), result);
                return exposureTime;
            }
            set
            {
                // The warning does not stop the write, and the exposure is still sent to the
                // camera.
                if (UseAutoShutter || UseAutoShutterSensor)
                    Log.Video.Warn("can not set when UseAutoShutter/UseAutoShutterSensor is enabled");
                int result = _api.is_Exposure(Handle, uEye.IS_EXPOSURE_CMD_SET_EXPOSURE, &value, (uint) Marshal.SizeOf(value));
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_Exposure), result);
            }
        }

        public unsafe double CurrentFrameRate
        {
            get
            {
                // Reads during or after disposal return 0 instead of calling the native API with a
                // released handle.
                if (_isDisposed || _isDisposing)
                    return 0;
                double fps = 0;
                // Reports the camera's measured frame rate, as opposed to the configured rate
                // returned by FrameRate.
                var result = _api.is_GetFramesPerSecond(this.Handle, &fps);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_GetFramesPerSecond), result);
                return fps;
            }
        }

        public unsafe double FrameRate
        {
            get
            {
                if (_isDisposed || _isDisposing)
                    return 0;
                double fps = 0;
                // Passing IS_GET_FRAMERATE as the rate argument turns is_SetFrameRate into a
                // query, and the current configured rate is written into fps.
                var result = _api.is_SetFrameRate(this.Handle, uEye.IS_GET_FRAMERATE, &fps);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_SetFrameRate), result);
                return fps;
            }
            set
            {
                // While either automatic frame-rate mode is on, the request is dropped without a
                // warning or an exception.
                if(UseAutoFrameRate || UseAutoFrameRateSensor)
                    return;

                double fpsNew = 0;
                // is_SetFrameRate writes the rate the camera actually applied into fpsNew, which
                // is not returned. Read FrameRate afterwards to see it.
                int result = _api.is_SetFrameRate(Handle, value, &fpsNew);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_SetFrameRate), result);
            }
        }
        
        public unsafe int PixelClock
        {
            get
            {
                uint retValue;
                // The current clock comes back as a uint and is cast to int for the interface.
                int result = _api.is_PixelClock(Handle, uEye.IS_PIXELCLOCK_CMD_GET, &retValue, (uint) Marshal.SizeOf(retValue));
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_PixelClock), result);
                return (int) retValue;
            }
            set
            {
                // Setting a pixel clock first switches off both automatic shutter modes, so a
                // later GetModeValue for exposure reports "Manual".
                if (UseAutoShutter || UseAutoShutterSensor)
                {
                    if (UseAutoShutter) UseAutoShutter = false;
                    if (UseAutoShutterSensor) UseAutoShutterSensor = false;
                }
                // The setter passes the address of its own value parameter, and a rejected clock
                // throws.
                int result = _api.is_PixelClock(Handle, uEye.IS_PIXELCLOCK_CMD_SET, &value, (uint) Marshal.SizeOf(value));
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_PixelClock), result);
            }
        }

        public bool CanUseAutoWhiteBalanceSensor
        {
            get
            {
                // The Bayer RG 8, 12 and 16 color modes report no sensor white balance, whatever
                // the capability bit says. The check uses the cached color mode.
                int[] notSupportedFormats = { uEye.IS_CM_BAYER_RG8, uEye.IS_CM_BAYER_RG12, uEye.IS_CM_BAYER_RG16 };
                if (notSupportedFormats.Contains(ColorMode))
                    return false;
                return (_autoInfo.AutoAbility & uEye.AC_SENSOR_WB) > 0;
            }
        }

        public unsafe bool UseAutoWhiteBalanceSensor
        {
            get
            {
                if (!CanUseAutoWhiteBalanceSensor) return false;
                double unused = 0;
                double enabled = 0;
                // The enable state comes back as a double, and values within 0.1 of 1 count as
                // enabled.
                int result = _api.is_SetAutoParameter(Handle, uEye.IS_GET_ENABLE_AUTO_SENSOR_WHITEBALANCE, &enabled, &unused);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_SetAutoParameter), result);
                return Math.Abs(enabled - 1) < 0.1;
            }
            set
            {
                if (!CanUseAutoWhiteBalanceSensor)
                {
                    Log.Video.Warn("not supported");
                    return;
                }

                // The current state is read first, and the native call is skipped when it already
                // matches, so a repeated write costs one query and no change.
                if (UseAutoWhiteBalanceSensor == value)
                    return;
                double unused = 0;
                double enabled = value ? 1 : 0;
                int result = _api.is_SetAutoParameter(Handle, uEye.IS_SET_ENABLE_AUTO_SENSOR_WHITEBALANCE, &enabled, &unused);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_SetAutoParameter), result);
            }
        }

        public bool CanUseAutoWhiteBalance
        {
            get
            {
                // The same three Bayer RG modes rule out host-side automatic white balance before
                // the capability bit is consulted.
                int[] notSupportedFormats = { uEye.IS_CM_BAYER_RG8, uEye.IS_CM_BAYER_RG12, uEye.IS_CM_BAYER_RG16 };
                if (notSupportedFormats.Contains(ColorMode))
                    return false;
                return (_autoInfo.AutoAbility & uEye.AC_WHITEBAL) > 0;
            }
        }

        public unsafe bool UseAutoWhiteBalance
        {
            get
            {
                if (!CanUseAutoWhiteBalance) return false;
                double unused = 0;
                double enabled = 0;
                int result = _api.is_SetAutoParameter(Handle, uEye.IS_GET_ENABLE_AUTO_WHITEBALANCE, &enabled, &unused);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_SetAutoParameter), result);
                return Math.Abs(enabled - 1) < 0.1;
            }
            set
            {
                if (!CanUseAutoWhiteBalance)
                {
                    Log.Video.Warn("not supported");
                    return;
                }

                // Like the other enable setters, this one reads the current state and writes only
                // on a change.
                if (UseAutoWhiteBalance == value)
                    return;
                double unused = 0;
                double enabled = value ? 1 : 0;
                int result = _api.is_SetAutoParameter(Handle, uEye.IS_SET_ENABLE_AUTO_WHITEBALANCE, &enabled, &unused);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_SetAutoParameter), result);
            }
        }

        public unsafe MinMaxValue<int> AutoWhiteBalanceGainRange
        {
            get
            {
                double valueMin = 0;
                double valueMax = 0;
                // The camera returns the range as two doubles, which are truncated to int. For
                // example, 12.7 becomes 12.
                int result = _api.is_SetAutoParameter(Handle, uEye.IS_GET_AUTO_WB_GAIN_RANGE, &valueMin, &valueMax);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_SetAutoParameter), result);
                return new MinMaxValue<int>((int) valueMin, (int) valueMax);
            }
            set
            {
                double valueMin = value.Min;
                double valueMax = value.Max;
                // Both bounds are sent in one call, so a caller changing one bound must pass the
                // other unchanged, as SetIntSettingValue does for the maximum.
                int result = _api.is_SetAutoParameter(Handle, uEye.IS_SET_AUTO_WB_GAIN_RANGE, &valueMin, &valueMax);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_SetAutoParameter), result);
            }
        }

        public bool CanUseAutoShutter => (_autoInfo.AutoAbility & uEye.AC_SHUTTER) > 0;


        public unsafe bool UseAutoShutter
        {
            get
            {
                if (!CanUseAutoShutter) return false;
                double unused = 0;
                double enabled = 0;
                int result = _api.is_SetAutoParameter(Handle, uEye.IS_GET_ENABLE_AUTO_SHUTTER, &enabled, &unused);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_SetAutoParameter), result);
                // Unlike most enable getters here, this one compares with exactly 1 rather than
                // within 0.1.
                return enabled == 1;
            }
            set
            {
                if (!CanUseAutoShutter)
                {
                    Log.Video.Warn("not supported");
                    return;
                }

                if (UseAutoShutter == value)
                    return;
                double unused = 0;
                double enabled = value ? 1 : 0;
                // The flag is sent as a double, 1 for on and 0 for off. The second pointer
                // argument is required by the call but unused.
                int result = _api.is_SetAutoParameter(Handle, uEye.IS_SET_ENABLE_AUTO_SHUTTER, &enabled, &unused);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_SetAutoParameter), result);
            }
        }

        public bool CanUseAutoShutterSensor => (_autoInfo.AutoAbility & uEye.AC_SENSOR_SHUTTER) > 0;


        public unsafe bool UseAutoShutterSensor
        {
            get
            {
                if (!CanUseAutoShutterSensor) return false;
                double unused = 0;
                double enabled = 0;
                int result = _api.is_SetAutoParameter(Handle, uEye.IS_GET_ENABLE_AUTO_SENSOR_SHUTTER, &enabled, &unused);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_SetAutoParameter), result);
                // This getter also tests for exactly 1.
                return enabled == 1;
            }
            set
            {
                if (!CanUseAutoShutterSensor)
                {
                    Log.Video.Warn("not supported");
                    return;
                }

                if (UseAutoShutterSensor == value)
                    return;
                double unused = 0;
                double enabled = value ? 1 : 0;
                int result = _api.is_SetAutoParameter(Handle, uEye.IS_SET_ENABLE_AUTO_SENSOR_SHUTTER, &enabled, &unused);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_SetAutoParameter), result);
            }
        }

        public bool CanUseAutoFrameRate => (_autoInfo.AutoAbility & uEye.AC_FRAMERATE) > 0;


        unsafe bool UseAutoFrameRate
        {
            get
            {
                if (!CanUseAutoFrameRate) return false;
                double enabled = 0;
                double unused = 0;
                int result = _api.is_SetAutoParameter(Handle, uEye.IS_GET_ENABLE_AUTO_FRAMERATE, &enabled, &unused);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_SetAutoParameter), result);
                return Math.Abs(enabled - 1) < 0.1;
            }
            set
            {
                if (!CanUseAutoFrameRate)
                {
                    Log.Video.Warn("not supported");
                    return;
                }

                // Enabling auto frame rate without either automatic shutter mode only logs a
                // warning, and the enable is still sent. SetModeValue therefore turns a shutter
                // mode on before the frame-rate mode.
                if (value && !UseAutoShutter && !UseAutoShutterSensor)
                {
                    Log.Video.Warn("UseAutoShutter/UseAutoShutterSensor must be enabled");
                }

                if (UseAutoFrameRate == value)
                    return;
                double enabled = value ? 1 : 0;
                double unused = 0;
                // The flag travels as a double through the shared is_SetAutoParameter entry point,
                // like every other auto enable.
                int result = _api.is_SetAutoParameter(Handle, uEye.IS_SET_ENABLE_AUTO_FRAMERATE, &enabled, &unused);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_SetAutoParameter), result);
            }
        }

        public bool CanUseAutoFrameRateSensor => (_autoInfo.AutoAbility & uEye.AC_SENSOR_FRAMERATE) > 0;

        unsafe bool UseAutoFrameRateSensor
        {
            get
            {
                if (!CanUseAutoFrameRateSensor) return false;
                double enabled = 0;
                double unused = 0;
                int result = _api.is_SetAutoParameter(Handle, uEye.IS_GET_ENABLE_AUTO_SENSOR_FRAMERATE, &enabled, &unused);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_SetAutoParameter), result);
                return Math.Abs(enabled - 1) < 0.1;
            }
            set
            {
                if (!CanUseAutoFrameRateSensor)
                {
                    Log.Video.Warn("not supported");
                    return;
                }

                if (UseAutoFrameRateSensor == value)
                    return;
                double enabled = value ? 1 : 0;
                double unused = 0;
                // A sensor auto frame rate is sent without the shutter warning that the host-side
                // setter gives.
                int result = _api.is_SetAutoParameter(Handle, uEye.IS_SET_ENABLE_AUTO_SENSOR_FRAMERATE, &enabled, &unused);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_SetAutoParameter), result);
            }
        }

        unsafe double AutoShutterMax
        {
            get
            {
                double unused = 0;
                double valueMax = 0;
                // The maximum auto shutter value is returned in the first pointer, and the second
                // is unused.
                var result = _api.is_SetAutoParameter(Handle, uEye.IS_GET_AUTO_SHUTTER_MAX, &valueMax, &unused);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_SetAutoParameter), result);
                return valueMax;
            }
            set
            {
                double unused = 0;
                double valueMax = value;
                // SetDoubleSettingValue calls this only with host auto shutter switched off and
                // the frame-rate mode set to "Manual", then restores both afterwards.
                var CheckResult = _api.is_SetAutoParameter(Handle, uEye.IS_SET_AUTO_SHUTTER_MAX, &valueMax, &unused);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_SetAutoParameter), CheckResult);
            }
        }

        unsafe int AutoGainMax

        {
            get
            {
                double unused = 0;
                double valueMax = 0;
                // The maximum auto gain comes back as a double and is truncated to int.
                var result = _api.is_SetAutoParameter(Handle, uEye.IS_GET_AUTO_GAIN_MAX, &valueMax, &unused);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_SetAutoParameter), result);
                return (int) valueMax;
            }
            set
            {
                double unused = 0;
                double valueMax = value;
                var result = _api.is_SetAutoParameter(Handle, uEye.IS_SET_AUTO_GAIN_MAX, &valueMax, &unused);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_SetAutoParameter), result);
            }
        }

        unsafe int AutoWhiteBalanceRedOffset

        {
            get
            {
                double redOffset = 0;
                double blueOffset = 0;
                // The offset call takes the blue offset through the first pointer and the red
                // through the second, matching the order the setters use.
                var CheckResult = _api.is_SetAutoParameter(Handle, uEye.IS_GET_AUTO_WB_OFFSET, &blueOffset, &redOffset);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_SetAutoParameter), CheckResult);
                return (int) redOffset;
            }
            set
            {
                double redOffset = value;
                // The native call sets both offsets at once, so the current blue offset is read
                // and sent back unchanged. For example, with blue at 5, setting red to 10 writes
                // blue 5 and red 10.
                double blueOffset = AutoWhiteBalanceBlueOffset;
                var result = _api.is_SetAutoParameter(Handle, uEye.IS_SET_AUTO_WB_OFFSET, &blueOffset, &redOffset);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_SetAutoParameter), result);
            }
        }

        unsafe int AutoWhiteBalanceBlueOffset

        {
            get
            {
                double redOffset = 0;
                double blueOffset = 0;
                int result = _api.is_SetAutoParameter(Handle, uEye.IS_GET_AUTO_WB_OFFSET, &blueOffset, &redOffset);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_SetAutoParameter), result);
                return (int) blueOffset;
            }
            set
            {
                // This setter mirrors the red setter: it reads the current red offset and writes
                // it back together with the new blue offset.
                double redOffset = AutoWhiteBalanceRedOffset;
                double blueOffset = value;
                int result = _api.is_SetAutoParameter(Handle, uEye.IS_SET_AUTO_WB_OFFSET, &blueOffset, &redOffset);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_SetAutoParameter), result);
            }
        }

        int HardwareGainMaster
        {
            // The get constant goes in the master slot with -1 in the colour slots. The native
            // return value is the gain itself and is not passed through a status check.
            get => _api.is_SetHardwareGain(Handle, uEye.IS_GET_MASTER_GAIN, -1, -1, -1);
            set
            {
                // Only the master slot carries the value, and the three colour slots are -1.
                int result = _api.is_SetHardwareGain(Handle, value, -1, -1, -1);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_SetHardwareGain), result);
            }
        }

        int HardwareGainRed
        {
            get => _api.is_SetHardwareGain(Handle, uEye.IS_GET_RED_GAIN, -1, -1, -1);
            set
            {
                // The warning does not prevent the write, and the red gain is still sent while an
                // automatic gain runs.
                if (UseAutoGain || UseAutoGainSensor)
                    Log.Video.Warn("can not set when UseAutoGain/UseAutoGainSensor is enabled");
                // Only the red slot carries the value. Master, green and blue are passed as -1.
                int result = _api.is_SetHardwareGain(Handle, -1, value, -1, -1);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_SetHardwareGain), result);
            }
        }


        int HardwareGainGreen
        {
            get => _api.is_SetHardwareGain(Handle, uEye.IS_GET_GREEN_GAIN, -1, -1, -1);
            set
            {
                if (UseAutoGain || UseAutoGainSensor)
                    Log.Video.Warn("can not set when UseAutoGain/UseAutoGainSensor is enabled");
                // Only the green slot carries the value.
                int result = _api.is_SetHardwareGain(Handle, -1, -1, value, -1);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_SetHardwareGain), result);
            }
        }

        int HardwareGainBlue
        {
            get => _api.is_SetHardwareGain(Handle, uEye.IS_GET_BLUE_GAIN, -1, -1, -1);
            set
            {
                if (UseAutoGain || UseAutoGainSensor)
                    Log.Video.Warn("can not set when UseAutoGain/UseAutoGainSensor is enabled");
                // Only the blue slot carries the value.
                int result = _api.is_SetHardwareGain(Handle, -1, -1, -1, value);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_SetHardwareGain), result);
            }
        }

        unsafe int AutoBrightnessReference
        {
            get
            {
                double unused = 0;
                double value = 0;
                // The brightness reference comes back as a double and is truncated to int.
                // GetIntSettingRange limits writes to 0..255.
                int result = _api.is_SetAutoParameter(Handle, uEye.IS_GET_AUTO_REFERENCE, &value, &unused);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_SetAutoParameter), result);
                return (int) value;
            }
            set
            {
                double unused = 0;
                double reference = value;
                int result = _api.is_SetAutoParameter(Handle, uEye.IS_SET_AUTO_REFERENCE, &reference, &unused);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_SetAutoParameter), result);
            }
        }

        public bool CanUseAutoGain => (_autoInfo.AutoAbility & uEye.AC_GAIN) > 0;


        public unsafe bool UseAutoGain
        {
            get
            {
                if (!CanUseAutoGain) return false;
                double enabled = 0;
                double unused = 0;
                int result = _api.is_SetAutoParameter(Handle, uEye.IS_GET_ENABLE_AUTO_GAIN, &enabled, &unused);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_SetAutoParameter), result);
                // The gain enable flag counts as on when within 0.1 of 1.
                return Math.Abs(enabled - 1) < 0.1;
            }
            set
            {
                if (!CanUseAutoGain)
                {
                    Log.Video.Warn("not supported");
                    return;
                }

                if (UseAutoGain == value)
                    return;
                double unused = 0;
                double enabled = value ? 1 : 0;
                int result = _api.is_SetAutoParameter(Handle, uEye.IS_SET_ENABLE_AUTO_GAIN, &enabled, &unused);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_SetAutoParameter), result);
            }
        }

        public bool CanUseAutoGainSensor => (_autoInfo.AutoAbility & uEye.AC_SENSOR_GAIN) > 0;

        public unsafe bool UseAutoGainSensor
        {
            get
            {
                if (!CanUseAutoGainSensor) return false;
                double enabled = 0;
                double unused = 0;
                int result = _api.is_SetAutoParameter(Handle, uEye.IS_GET_ENABLE_AUTO_SENSOR_GAIN, &enabled, &unused);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_SetAutoParameter), result);
                return Math.Abs(enabled - 1) < 0.1;
            }
            set
            {
                if (!CanUseAutoGainSensor)
                {
                    Log.Video.Warn("not supported");
                    return;
                }

                // This setter uses the same read-compare-write pattern, so enabling an already
                // enabled sensor gain makes no native write.
                if (UseAutoGainSensor == value)
                    return;
                double unused = 0;
                double enabled = value ? 1 : 0;
                int result = _api.is_SetAutoParameter(Handle, uEye.IS_SET_ENABLE_AUTO_SENSOR_GAIN, &enabled, &unused);
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_SetAutoParameter), result);
            }
        }

        public VideoSourceUEye VideoSource => _videoSource;

        /// <summary>
        /// Holds _syncRoot while reading several enable flags, so the returned mode string is
        /// formed under the same lock the setting writers use.
        /// </summary>
        public string GetModeValue(UEyeModeValueSetting setting)
        {
            lock (_syncRoot)
            {
                switch (setting)
                {
                    case UEyeModeValueSetting.ExposureMode:
                        // When both the sensor and host shutter automatics are on, the sensor one
                        // takes precedence and "Auto(sensor)" is returned.
                        if (UseAutoShutterSensor)
                            return "Auto(sensor)";
                        return UseAutoShutter ? "Auto" : "Manual";
                    case UEyeModeValueSetting.FrameRateMode:
                        if (UseAutoFrameRateSensor)
                            return "Auto(sensor)";
                        return UseAutoFrameRate ? "Auto" : "Manual";
                    case UEyeModeValueSetting.MasterGainMode:
                        if (UseAutoGainSensor)
                            return "Auto(sensor)";
                        return UseAutoGain ? "Auto" : "Manual";
                    case UEyeModeValueSetting.WhiteBalanceMode:
                        // For white balance, only the host-side flag is read.
                        return UseAutoWhiteBalance ? "Auto" : "Manual";
                    default:
                        throw new ArgumentOutOfRangeException(nameof(setting));
                }
            }
        }

        public ReadOnlyCollection<string> GetModeValueRange(UEyeModeValueSetting setting)
        {
            lock (_syncRoot)
            {
                switch (setting)
                {
                    // Each list is built in the order Auto, Auto(sensor), Manual, and Manual is
                    // always present. For example, a camera with both shutter capabilities gets
                    // ["Auto", "Auto(sensor)", "Manual"], and one with neither gets ["Manual"].
                    case UEyeModeValueSetting.ExposureMode:
                        List<string> exposureModeList = new List<string>();
                        if (CanUseAutoShutter) exposureModeList.Add("Auto");
                        if (CanUseAutoShutterSensor) exposureModeList.Add("Auto(sensor)");
                        exposureModeList.Add("Manual");
                        return exposureModeList.AsReadOnly();
                    case UEyeModeValueSetting.FrameRateMode:
                        List<string> frameRateModeList = new List<string>();
                        if (CanUseAutoFrameRate) frameRateModeList.Add("Auto");
                        if (CanUseAutoFrameRateSensor) frameRateModeList.Add("Auto(sensor)");
                        frameRateModeList.Add("Manual");
                        return frameRateModeList.AsReadOnly();
                    case UEyeModeValueSetting.MasterGainMode:
                        List<string> gainModeList = new List<string>();
                        if (CanUseAutoGain) gainModeList.Add("Auto");
                        if (CanUseAutoGainSensor) gainModeList.Add("Auto(sensor)");
                        gainModeList.Add("Manual");
                        return gainModeList.AsReadOnly();
                    case UEyeModeValueSetting.WhiteBalanceMode:
                        List<string> whiteBalanceModeList = new List<string>();
                        if (CanUseAutoWhiteBalance) whiteBalanceModeList.Add("Auto");
                        if (CanUseAutoWhiteBalanceSensor) whiteBalanceModeList.Add("Auto(sensor)");
                        whiteBalanceModeList.Add("Manual");
                        return whiteBalanceModeList.AsReadOnly();
                    default:
                        throw new ArgumentOutOfRangeException(nameof(setting));
                }
            }
        }

        /// <summary>
        /// Value strings that match no inner case change nothing, while an unknown setting throws.
        /// Each Use* setter only warns when its capability is missing, so a mode can end up only
        /// partly applied on a limited camera.
        /// </summary>
        public void SetModeValue(UEyeModeValueSetting setting, string value)
        {
            lock (_syncRoot)
            {
                switch (setting)
                {
                    case UEyeModeValueSetting.ExposureMode:
                        {
                            switch (value)
                            {
                                case "Auto":
                                    // A running sensor auto frame rate is switched off, host auto
                                    // shutter is enabled, and only then is host auto frame rate
                                    // enabled in its place. This order avoids the UseAutoFrameRate
                                    // warning about a missing automatic shutter.
                                    var needsToActivateAutoFrameRate = UseAutoFrameRateSensor;
                                    if(needsToActivateAutoFrameRate)
                                        UseAutoFrameRateSensor = false;
                                    UseAutoShutterSensor = false;
                                    UseAutoShutter = true;
                                    if (needsToActivateAutoFrameRate)
                                        UseAutoFrameRate = true;

                                    break;
                                case "Auto(sensor)":
                                    // Moving exposure to the sensor moves a host-side auto frame
                                    // rate and auto gain over to their sensor-side counterparts
                                    // rather than dropping them.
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
                                    // Manual exposure also ends both automatic frame-rate modes,
                                    // which the other branches pair with an automatic shutter.
                                    UseAutoFrameRate = false;
                                    UseAutoFrameRateSensor = false;
                                    UseAutoShutterSensor = false;
                                    UseAutoShutter = false;
                                    break;
                            }

                            break;
                        }
                    case UEyeModeValueSetting.FrameRateMode:
                        {
                            switch (value)
                            {
                                case "Auto":
                                    // Host auto frame rate switches off both gain automatics and
                                    // turns on host auto shutter before enabling itself.
                                    UseAutoGain = false;
                                    UseAutoGainSensor = false;
                                    UseAutoShutterSensor = false;
                                    UseAutoShutter = true;
                                    UseAutoFrameRateSensor = false;
                                    UseAutoFrameRate = true;
                                    break;
                                case "Auto(sensor)":
                                    // The sensor variant clears both gain automatics and the
                                    // host-side frame rate and shutter, then enables the sensor
                                    // shutter before the sensor frame rate.
                                    UseAutoGain = false;
                                    UseAutoGainSensor = false;
                                    UseAutoFrameRate = false;
                                    UseAutoShutter = false;
                                    UseAutoShutterSensor = true;
                                    UseAutoFrameRateSensor = true;
                                    break;
                                case "Manual":
                                    // Manual frame rate clears only the frame-rate flags, and the
                                    // shutter and gain modes stay as they are.
                                    UseAutoFrameRateSensor = false;
                                    UseAutoFrameRate = false;
                                    break;
                            }

                            break;
                        }
                    case UEyeModeValueSetting.MasterGainMode:
                        {
                            switch (value)
                            {
                                case "Auto":
                                    // Either automatic gain mode ends both automatic frame-rate
                                    // modes first.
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
                                    // Manual gain clears only the two gain flags.
                                    UseAutoGainSensor = false;
                                    UseAutoGain = false;
                                    break;
                            }

                            break;
                        }
                    case UEyeModeValueSetting.WhiteBalanceMode:
                        {
                            switch (value)
                            {
                                case "Auto":
                                    // The two white-balance automatics are exclusive: the other
                                    // flag is cleared before the chosen one is set.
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
                        }
                    default:
                        throw new ArgumentOutOfRangeException(nameof(setting));
                }
            }
        }

        /// <summary>
        /// Starts from zeros and fills min, max and increment from one native range query. A
        /// failing query throws, and an unknown setting throws ArgumentOutOfRangeException.
        /// </summary>
        public MinMaxIncValue<double> GetDoubleSettingRange(UEyeDoubleSettingValue setting)
        {
            lock (_syncRoot)
            {
                double minimumValue = 0;
                double maximumValue = 0;
                double incValue = 0;
                switch (setting)
                {
                    case UEyeDoubleSettingValue.FrameRateValue:
                    {
                        // The non-zero status from GetFrameRateRange is turned into an exception
                        // here rather than by the range method itself.
                        int result = GetFrameRateRange(ref minimumValue, ref maximumValue, ref incValue);
                        UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(GetFrameRateRange), result);
                        break;
                    }
                    case UEyeDoubleSettingValue.ExposureValue:
                    // Both exposure entries share one range: the fine-increment range when the
                    // camera reports fine control, otherwise the normal exposure range.
                    case UEyeDoubleSettingValue.ExposureAutoMax:
                    {
                        if (IsFineExposureControlSupported)
                        {
                            int result = GetExposureFineIncrementRange(ref minimumValue, ref maximumValue, ref incValue);
                            UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(GetExposureFineIncrementRange), result);
                        }
                        else
                        {
                            int result = GetExposureRange(ref minimumValue, ref maximumValue, ref incValue);
                            UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(GetExposureRange), result);
                        }

                        break;
                    }
                    default:
                        throw new ArgumentOutOfRangeException(nameof(setting));
                }

                return new MinMaxIncValue<double>(minimumValue, maximumValue, incValue);
            }
        }

        public void SetDoubleSettingValue(UEyeDoubleSettingValue setting, double value)
        {
            lock (_syncRoot)
            {
                // When LogProperties is set, the requested value is logged before clamping, so the
                // log shows what the caller asked for.
                if (VideoSource.SettingsUEye.LogProperties)
                {
                    Log.Video.Info($"{setting} {value}");
                }
                // Clamped into the current range, for example a 0.5–50 fps range turns a request
                // of 80 into 50. Because the range is queried on every call, it follows the
                // camera's current state.
                var valueRange = GetDoubleSettingRange(setting);
                value = value.Clamp(valueRange.Min, valueRange.Max);
                switch (setting)
                {
                    case UEyeDoubleSettingValue.FrameRateValue:
                        FrameRate = value;
                        break;
                    case UEyeDoubleSettingValue.ExposureValue:
                        // Exposure is written only with both automatic shutters off. Otherwise the
                        // request is dropped silently, but LastTimeSettingChanged is still
                        // stamped.
                        if (!UseAutoShutter && !UseAutoShutterSensor)
                            ExposureTime = value;
                        break;
                    case UEyeDoubleSettingValue.ExposureAutoMax:
                        // Writing the auto shutter maximum switches frame-rate mode to Manual
                        // and auto shutter off for the write, then restores both, so afterwards
                        // auto shutter and the frame-rate mode are as before.
                        var frameRateMode = GetModeValue(UEyeModeValueSetting.FrameRateMode);
                        SetModeValue(UEyeModeValueSetting.FrameRateMode, "Manual");
                        var AutoShutterEnabled = UseAutoShutter;
                        UseAutoShutter = false;
                        AutoShutterMax = value;
                        UseAutoShutter = AutoShutterEnabled;
                        SetModeValue(UEyeModeValueSetting.FrameRateMode, frameRateMode);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(setting));
                }
                LastTimeSettingChanged = DateTime.Now;
            }
        }

        /// <summary>
        /// Returns what the camera reports now through the properties, with no clamping. A failing
        /// query throws.
        /// </summary>
        public double GetDoubleSettingValue(UEyeDoubleSettingValue setting)
        {
            lock (_syncRoot)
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
                        throw new ArgumentOutOfRangeException(nameof(setting));
                }
            }
        }

        /// <summary>
        /// Most int ranges are fixed here. Only pixel clock, automatic white-balance gain and edge
        /// enhancement come from cached fields or from the camera.
        /// </summary>
        public MinMaxIncValue<int> GetIntSettingRange(UEyeIntValueSetting setting)
        {
            lock (_syncRoot)
            {
                int minimumValue;
                int maximumValue;
                int incValue;
                switch (setting)
                {
                    case UEyeIntValueSetting.PixelClockValue:
                        // The pixel-clock range is built from the cached uint fields, cast to int.
                        minimumValue = (int) _pixelClockMin;
                        maximumValue = (int) _pixelClockMax;
                        incValue = (int) _pixelClockInc;
                        break;
                    case UEyeIntValueSetting.MasterGainValue:
                        minimumValue = 0;
                        maximumValue = 100;
                        incValue = 1;
                        break;
                    case UEyeIntValueSetting.AutoWhiteBalanceGainMin:
                    case UEyeIntValueSetting.AutoWhiteBalanceGainMax:
                        // Both gain entries return the camera's current automatic white-balance
                        // gain range.
                        MinMaxValue<int> currentAutoWhiteBalaceValue = AutoWhiteBalanceGainRange;
                        minimumValue = currentAutoWhiteBalaceValue.Min;
                        maximumValue = currentAutoWhiteBalaceValue.Max;
                        incValue = 1;
                        break;
                    case UEyeIntValueSetting.BrightnessAutoReference:
                        minimumValue = 0;
                        maximumValue = 255;
                        incValue = 1;
                        break;
                    case UEyeIntValueSetting.AutoWhiteBalanceRedOffset:
                    case UEyeIntValueSetting.AutoWhiteBalanceBlueOffset:
                        minimumValue = -50;
                        maximumValue = 50;
                        incValue = 1;
                        break;
                    case UEyeIntValueSetting.WhiteBalanceColorGainRedValue:
                    case UEyeIntValueSetting.WhiteBalanceColorGainGreenValue:
                    case UEyeIntValueSetting.WhiteBalanceColorGainBlueValue:
                        minimumValue = 0;
                        maximumValue = 100;
                        incValue = 1;
                        break;
                    case UEyeIntValueSetting.EdgeEnhancement:
                        // Unsupported edge enhancement yields 0..0 with step 0, so
                        // SetIntSettingValue clamps every request for it to 0.
                        if (!IsEdgeEnhancementSupported)
                        {
                            minimumValue = 0;
                            maximumValue = 0;
                            incValue = 0;
                        }
                        else
                        {
                            // The uint range from the camera is cast to int for the shared int
                            // interface.
                            var currentValue = EdgeEnhancementRange;
                            minimumValue = (int) currentValue.Min;
                            maximumValue = (int) currentValue.Max;
                            incValue = (int) currentValue.Inc;
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(setting));
                }

                return new MinMaxIncValue<int>(minimumValue, maximumValue, incValue);
            }
        }

        /// <summary>
        /// Region ranges start at 0 and end at the sensor maximum. Width steps by 4 and x, y and
        /// height by 2, so a sensor 1280 pixels wide gives a RegionWidth range of 0..1280 in steps
        /// of 4.
        /// </summary>
        public MinMaxIncValue<uint> GetUIntSettingRange(UEyeUIntValueSetting setting)
        {
            lock (_syncRoot)
            {
                uint minimumValue;
                uint maximumValue;
                uint incValue;
                switch (setting)
                {
                    case UEyeUIntValueSetting.RegionHeight:
                        minimumValue = 0;
                        maximumValue = _sensorInfo.nMaxHeight;
                        incValue = 2;
                        break;
                    case UEyeUIntValueSetting.RegionWidth:
                        minimumValue = 0;
                        maximumValue = _sensorInfo.nMaxWidth;
                        incValue = 4;
                        break;
                    case UEyeUIntValueSetting.RegionX:
                        minimumValue = 0;
                        maximumValue = _sensorInfo.nMaxWidth;
                        incValue = 2;
                        break;
                    case UEyeUIntValueSetting.RegionY:
                        minimumValue = 0;
                        maximumValue = _sensorInfo.nMaxHeight;
                        incValue = 2;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(setting));
                }

                return new MinMaxIncValue<uint>(minimumValue, maximumValue, incValue);
            }
        }

        public void SetIntSettingValue(UEyeIntValueSetting setting, int value)
        {
            lock (_syncRoot)
            {
                if (VideoSource.SettingsUEye.LogProperties)
                {
                    Log.Video.Info($"{setting} {value}");
                }
                // The value is clamped to the range from GetIntSettingRange. For example, a
                // brightness reference of 300 becomes 255, and an offset of -80 becomes -50.
                var valueRange = GetIntSettingRange(setting);
                value = value.Clamp(valueRange.Min, valueRange.Max);
                switch (setting)
                {
                    case UEyeIntValueSetting.PixelClockValue:
                        // The clamped pixel clock is replaced by the list entry FindClosestTo
                        // returns. When the list is null or no entry comes back, the clamped value
                        // is sent as it is.
                        var pixelClock = _pixelClockList?.FindClosestTo(value);
                        if (pixelClock is not null)
                        {
                            value = pixelClock.Value;
                        }
                        PixelClock = value;
                        break;
                    case UEyeIntValueSetting.MasterGainValue:
                        // Master gain is written only with both gain automatics off. Otherwise it
                        // is skipped without a warning.
                        if (!UseAutoGain && !UseAutoGainSensor)
                        {
                            var result =
                                _api.is_SetHardwareGain(Handle, value, -1, -1, -1);
                            UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_SetHardwareGain), result);
                        }

                        break;
                    case UEyeIntValueSetting.WhiteBalanceColorGainRedValue:
                        HardwareGainRed = value;
                        break;
                    case UEyeIntValueSetting.WhiteBalanceColorGainGreenValue:
                        HardwareGainGreen = value;
                        break;
                    case UEyeIntValueSetting.WhiteBalanceColorGainBlueValue:
                        HardwareGainBlue = value;
                        break;
                    case UEyeIntValueSetting.AutoWhiteBalanceGainMax:
                        // Only the maximum changes, because the current minimum is read back and
                        // sent with the new maximum in one call.
                        AutoWhiteBalanceGainRange = new MinMaxValue<int>(AutoWhiteBalanceGainRange.Min, value);
                        break;
                    case UEyeIntValueSetting.BrightnessAutoReference:
                        AutoBrightnessReference = value;
                        break;
                    case UEyeIntValueSetting.AutoWhiteBalanceBlueOffset:
                        AutoWhiteBalanceBlueOffset = value;
                        break;
                    case UEyeIntValueSetting.AutoWhiteBalanceRedOffset:
                        AutoWhiteBalanceRedOffset = value;
                        break;
                    case UEyeIntValueSetting.EdgeEnhancement:
                        // The clamped int goes to the camera as a uint. The clamp keeps it within
                        // the range the camera reported, or at 0 when edge enhancement is
                        // unsupported.
                        EdgeEnhancement = (uint) value;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(setting));
                }
                LastTimeSettingChanged = DateTime.Now;
            }
        }

        /// <summary>
        /// Reads the current value from the camera or through the properties, without the clamping
        /// applied on writes.
        /// </summary>
        public int GetIntSettingValue(UEyeIntValueSetting setting)
        {
            lock (_syncRoot)
            {
                switch (setting)
                {
                    case UEyeIntValueSetting.PixelClockValue:
                        return PixelClock;
                    case UEyeIntValueSetting.MasterGainValue:
                        // The native return value is the master gain itself, and no status check
                        // is applied.
                        return _api.is_SetHardwareGain(Handle, uEye.IS_GET_MASTER_GAIN, -1, -1, -1);
                    case UEyeIntValueSetting.BrightnessAutoReference:
                        return AutoBrightnessReference;
                    case UEyeIntValueSetting.AutoWhiteBalanceBlueOffset:
                        return AutoWhiteBalanceBlueOffset;
                    case UEyeIntValueSetting.AutoWhiteBalanceRedOffset:
                        return AutoWhiteBalanceRedOffset;
                    case UEyeIntValueSetting.AutoWhiteBalanceGainMin:
                    case UEyeIntValueSetting.AutoWhiteBalanceGainMax:
                        return 0; //noop
                    case UEyeIntValueSetting.WhiteBalanceColorGainRedValue:
                        return HardwareGainRed;
                    case UEyeIntValueSetting.WhiteBalanceColorGainGreenValue:
                        return HardwareGainGreen;
                    case UEyeIntValueSetting.WhiteBalanceColorGainBlueValue:
                        return HardwareGainBlue;
                    case UEyeIntValueSetting.EdgeEnhancement:
                        return (int) EdgeEnhancement;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(setting));
                }
            }
        }

        /// <summary>
        /// Region values come from the video source's stored settings, not from a query of the
        /// camera's current AOI.
        /// </summary>
        public uint GetUIntSettingValue(UEyeUIntValueSetting setting)
        {
            lock (_syncRoot)
            {
                switch (setting)
                {
                    case UEyeUIntValueSetting.RegionHeight:
                        return VideoSource.SettingsUEye.RegionHeight;
                    case UEyeUIntValueSetting.RegionWidth:
                        return VideoSource.SettingsUEye.RegionWidth;
                    case UEyeUIntValueSetting.RegionX:
                        return VideoSource.SettingsUEye.RegionX;
                    case UEyeUIntValueSetting.RegionY:
                        return VideoSource.SettingsUEye.RegionY;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(setting));
                }
            }
        }

        /// <summary>
        /// The timing call itself is not made under _syncRoot, but the two setting writes that
        /// follow take the lock.
        /// </summary>
        public unsafe void StartAction(UEyeActionSetting action)
        {
            switch (action)
            {
                case UEyeActionSetting.StartPixelClockAutoCalculation:
                    int pixelClock = 0;
                    double frameRate = 0;
                    // The optimal-timing command runs once and writes the chosen pixel clock and
                    // frame rate into the two locals.
                    int result = _api.is_SetOptimalCameraTiming(Handle, uEye.IS_BEST_PCLK_RUN_ONCE, 4000, &pixelClock, &frameRate);
                    UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InvalidOperation_DeviceIsCapturingImages, nameof(_api.is_SetOptimalCameraTiming), result);
                    // The results pass through SetIntSettingValue and SetDoubleSettingValue, so
                    // they are clamped, snapped to the pixel-clock list, logged and stamped like
                    // user input. The pixel clock is applied before the frame rate.
                    SetIntSettingValue(UEyeIntValueSetting.PixelClockValue, pixelClock);
                    SetDoubleSettingValue(UEyeDoubleSettingValue.FrameRateValue, frameRate);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(action));
            }
        }

        public ImagePixelFormatEnum? GetCurrentPixelFormat()
        {
            try
            {
                // Any exception from GetPixelFormat is logged as a warning and turned into null,
                // so callers get no exception for an unsupported or unreadable mode.
                return GetPixelFormat();
            }
            catch (Exception ex)
            {
                Log.Video.Warn(ex, "Failed to get current pixel format from camera");
                return null;
            }
        }

        public IReadOnlyList<ImagePixelFormatEnum> GetAvailablePixelFormats()
        {
            var availableFormats = new System.Collections.Generic.List<ImagePixelFormatEnum>();

            // Test each supported color mode
            int[] testModes = _sensorInfo.nColorMode == uEye.IS_COLORMODE_BAYER
                ? [uEye.IS_CM_BAYER_RG8, uEye.IS_CM_BAYER_RG10, uEye.IS_CM_BAYER_RG12, uEye.IS_CM_BAYER_RG16]
                : [uEye.IS_CM_MONO8, uEye.IS_CM_MONO10, uEye.IS_CM_MONO12, uEye.IS_CM_MONO16];

            // The cached mode is remembered so the camera can be put back after the probes below.
            var originalColorMode = _colorMode;

            foreach (var mode in testModes)
            {
                // Each probe really switches the camera's color mode. A mode the camera rejects is
                // skipped and adds no entry.
                var result = _api.is_SetColorMode(Handle, mode);
                if (result != uEye.IS_SUCCESS)
                    continue;

                // A Bayer mode is reported in the sensor's own Bayer order, taken from its
                // upper-left pixel.
                var pixelFormat = MapColorModeToPixelFormat(mode);
                if (pixelFormat != null)
                {
                    availableFormats.Add(pixelFormat.Value);
                }
            }

            // Restore original color mode
            _api.is_SetColorMode(Handle, originalColorMode);
            // The direct call restores the camera, and the cache is reset to the same value. This
            // bypasses the ColorMode setter and its exception on a rejected mode.
            _colorMode = originalColorMode;

            return availableFormats.AsReadOnly();
        }

        public void SetPixelFormat(ImagePixelFormatEnum format)
        {
            // A format with no color mode throws ArgumentException before any native call is made.
            var colorMode = MapPixelFormatToColorMode(format);
            if (colorMode == null)
            {
                throw new ArgumentException($"Unsupported pixel format for IDS camera: {format}", nameof(format));
            }

            // The write goes through the ColorMode setter, which throws on rejection before the
            // info message is logged.
            ColorMode = colorMode.Value;
            Log.Video.Info($"Set IDS camera pixel format to {format} (color mode {colorMode.Value})");
        }

        /// <summary>
        /// Returns null for modes outside the mono and Bayer RG set, such as the packed RGB modes,
        /// which GetPixelFormat maps itself.
        /// </summary>
        private ImagePixelFormatEnum? MapColorModeToPixelFormat(int colorMode)
        {
            switch (colorMode)
            {
                case uEye.IS_CM_MONO8:
                    return ImagePixelFormatEnum.Gray8;
                case uEye.IS_CM_MONO10:
                    return ImagePixelFormatEnum.Gray10;
                case uEye.IS_CM_MONO12:
                    return ImagePixelFormatEnum.Gray12;
                case uEye.IS_CM_MONO16:
                    return ImagePixelFormatEnum.Gray16;
                case uEye.IS_CM_BAYER_RG8:
                    return GetBayerFormatForBitDepth(8);
                case uEye.IS_CM_BAYER_RG10:
                    return GetBayerFormatForBitDepth(10);
                case uEye.IS_CM_BAYER_RG12:
                    return GetBayerFormatForBitDepth(12);
                case uEye.IS_CM_BAYER_RG16:
                    return GetBayerFormatForBitDepth(16);
                default:
                    return null;
            }
        }

        private ImagePixelFormatEnum GetBayerFormatForBitDepth(int bitDepth)
        {
            // Upper-left pixel 0 maps to RG, 1 to GR, 2 to BG and 3 to GB. An unknown corner or
            // bit depth falls back to SensorRawRG8, so corner 2 with depth 12 gives SensorRawBG12.
            switch (_sensorInfo.nUpperLeftBayerPixel)
            {
                case 0:
                    return bitDepth switch
                    {
                        8 => ImagePixelFormatEnum.SensorRawRG8,
                        10 => ImagePixelFormatEnum.SensorRawRG10,
                        12 => ImagePixelFormatEnum.SensorRawRG12,
                        16 => ImagePixelFormatEnum.SensorRawRG16,
                        _ => ImagePixelFormatEnum.SensorRawRG8
                    };
                case 1:
                    return bitDepth switch
                    {
                        8 => ImagePixelFormatEnum.SensorRawGR8,
                        10 => ImagePixelFormatEnum.SensorRawGR10,
                        12 => ImagePixelFormatEnum.SensorRawGR12,
                        16 => ImagePixelFormatEnum.SensorRawGR16,
                        _ => ImagePixelFormatEnum.SensorRawRG8
                    };
                case 2:
                    return bitDepth switch
                    {
                        8 => ImagePixelFormatEnum.SensorRawBG8,
                        10 => ImagePixelFormatEnum.SensorRawBG10,
                        12 => ImagePixelFormatEnum.SensorRawBG12,
                        16 => ImagePixelFormatEnum.SensorRawBG16,
                        _ => ImagePixelFormatEnum.SensorRawRG8
                    };
                case 3:
                    return bitDepth switch
                    {
                        8 => ImagePixelFormatEnum.SensorRawGB8,
                        10 => ImagePixelFormatEnum.SensorRawGB10,
                        12 => ImagePixelFormatEnum.SensorRawGB12,
                        16 => ImagePixelFormatEnum.SensorRawGB16,
                        _ => ImagePixelFormatEnum.SensorRawRG8
                    };
                default:
                    return ImagePixelFormatEnum.SensorRawRG8;
            }
        }

        private int? MapPixelFormatToColorMode(ImagePixelFormatEnum format)
        {
            // All four Bayer orders of one depth map to the same RG color-mode constant. Reading
            // back then yields the sensor's own order, so SensorRawGB12 on a sensor whose
            // upper-left pixel is 0 comes back as SensorRawRG12.
            switch (format)
            {
                case ImagePixelFormatEnum.Gray8:
                    return uEye.IS_CM_MONO8;
                case ImagePixelFormatEnum.Gray10:
                    return uEye.IS_CM_MONO10;
                case ImagePixelFormatEnum.Gray12:
                    return uEye.IS_CM_MONO12;
                case ImagePixelFormatEnum.Gray16:
                    return uEye.IS_CM_MONO16;
                case ImagePixelFormatEnum.SensorRawRG8:
                case ImagePixelFormatEnum.SensorRawBG8:
                case ImagePixelFormatEnum.SensorRawGR8:
                case ImagePixelFormatEnum.SensorRawGB8:
                    return uEye.IS_CM_BAYER_RG8;
                case ImagePixelFormatEnum.SensorRawRG10:
                case ImagePixelFormatEnum.SensorRawBG10:
                case ImagePixelFormatEnum.SensorRawGR10:
                case ImagePixelFormatEnum.SensorRawGB10:
                    return uEye.IS_CM_BAYER_RG10;
                case ImagePixelFormatEnum.SensorRawRG12:
                case ImagePixelFormatEnum.SensorRawBG12:
                case ImagePixelFormatEnum.SensorRawGR12:
                case ImagePixelFormatEnum.SensorRawGB12:
                    return uEye.IS_CM_BAYER_RG12;
                case ImagePixelFormatEnum.SensorRawRG16:
                case ImagePixelFormatEnum.SensorRawBG16:
                case ImagePixelFormatEnum.SensorRawGR16:
                case ImagePixelFormatEnum.SensorRawGB16:
                    return uEye.IS_CM_BAYER_RG16;
                default:
                    return null;
            }
        }

        public ImagePixelFormatEnum GetPixelFormat()
        {
            // Mono and Bayer modes are resolved first through the shared mapping, and packed RGB
            // modes fall through to the switch below.
            var colorMode = MapColorModeToPixelFormat(this.ColorMode);
            if (colorMode != null)
                return colorMode.Value;

            // This switch reads _colorMode directly, which is the same cached value the ColorMode
            // getter returned above.
            switch (_colorMode)
            {
                case uEye.IS_CM_RGB8_PACKED:
                    return ImagePixelFormatEnum.Rgb24;
                case uEye.IS_CM_RGBA8_PACKED:
                    return ImagePixelFormatEnum.Rgba32;
                case uEye.IS_CM_BGR8_PACKED:
                    return ImagePixelFormatEnum.Bgr24;
                case uEye.IS_CM_BGRA8_PACKED:
                    return ImagePixelFormatEnum.Bgra32;

                default:
                    throw new NotSupportedException($"Current ColorMode {_colorMode} not supported");
            }
        }

        public bool GetPixelFormatFlipped()
        {
            // Every listed mode returns false, and any other cached mode throws
            // NotSupportedException, packed BGR565 included.
            switch (this.ColorMode)
            {
                case uEye.IS_CM_MONO8:
                case uEye.IS_CM_BAYER_RG8:
                case uEye.IS_CM_MONO12:
                case uEye.IS_CM_BAYER_RG12:
                case uEye.IS_CM_MONO16:
                case uEye.IS_CM_BAYER_RG16:
                case uEye.IS_CM_BAYER_RG10:
                case uEye.IS_CM_MONO10:
                    return false;
                case uEye.IS_CM_BGRA8_PACKED:
                case uEye.IS_CM_BGR8_PACKED:
                case uEye.IS_CM_RGBA8_PACKED:
                case uEye.IS_CM_RGB8_PACKED:
                    return false;
                default:
                    throw new NotSupportedException("current ColorMode not supported");
            }
        }

        public int GetError(ref int pErr, IntPtr ppcErr)
        {
            // An invalid handle returns IS_INVALID_CAMERA_HANDLE without calling the native API.
            if (Handle.IsInvalid)
            {
                return uEye.IS_INVALID_CAMERA_HANDLE;
            }
            return _api.is_GetError(Handle, ref pErr, ppcErr);
        }

        private int GetBytePerPixel()
        {
            // Integer division of GetBitsPixel: 24 bits give 3 bytes, and the 10-bit modes,
            // counted as 16 bits, give 2.
            return GetBitsPixel() / 8;
        }

        public int GetBitsPixel()
        {
            // The 10-, 12- and 16-bit mono and Bayer modes all occupy 16 bits per pixel. Packed
            // RGB takes 24 bits and RGBA 32, and any other mode throws with the mode attached as
            // data.
            switch (_colorMode)
            {
                case uEye.IS_CM_MONO8:
                case uEye.IS_CM_BAYER_RG8:
                    return 8;
                case uEye.IS_CM_MONO12:
                case uEye.IS_CM_BAYER_RG12:
                case uEye.IS_CM_MONO16:
                case uEye.IS_CM_BAYER_RG16:
                case uEye.IS_CM_BAYER_RG10:
                case uEye.IS_CM_MONO10:
                    return 16;
                case uEye.IS_CM_BGR8_PACKED:
                case uEye.IS_CM_RGB8_PACKED:
                    return 24;
                case uEye.IS_CM_BGRA8_PACKED:
                case uEye.IS_CM_RGBA8_PACKED:
                    return 32;
                default:
                    throw new NotSupportedException("ColorMode not supported")
                        .AddData(_colorMode, nameof(ColorMode));
            }
        }

        private void ApplyGammaDefaults()
        {
            try
            {
                // Set hardware gamma to disabled by default (0)
                if (_api.is_SetHardwareGamma(Handle, 0) == uEye.IS_SUCCESS)
                {
                    Log.Video.Info("Camera hardware gamma disabled");
                }
            }
            catch (Exception ex)
            {
                Log.Video.Warn(ex, "Failed to apply gamma defaults - camera may not support gamma control");
            }
        }

        private bool IsAOISupported()
        {
            var viewPortSupportPointer = -1;
            var supported = false;
            unsafe
            {
                // The answer starts at -1 and counts only when the query succeeds. Any non-zero
                // answer means supported, and a failed query returns false.
                if (_api.is_ImageFormat(Handle, uEye.IMGFRMT_CMD_GET_ARBITRARY_AOI_SUPPORTED, &viewPortSupportPointer,
                    (uint) Marshal.SizeOf(viewPortSupportPointer)) == uEye.IS_SUCCESS)
                {
                    supported = viewPortSupportPointer != 0;
                }
            }

            return supported;
        }

        private void UpdateSetting(UEyeIntValueSetting ueyeSetting, int? setting,
            Func<int> defaultValue = null)
        {
            // An explicit value wins, and the default factory is invoked only when the value is
            // null. With both null, nothing is written. The three overloads follow the same rule.
            if (setting is not null)
            {
                SetIntSettingValue(ueyeSetting, setting.Value);
            }
            else if (defaultValue is not null)
            {
                SetIntSettingValue(ueyeSetting, defaultValue());
            }
        }

        private void UpdateSetting(UEyeDoubleSettingValue ueyeSetting, double? setting,
            Func<double> defaultValue = null)
        {
            if (setting is not null)
            {
                SetDoubleSettingValue(ueyeSetting, setting.Value);
            }
            else if (defaultValue is not null)
            {
                SetDoubleSettingValue(ueyeSetting, defaultValue());
            }
        }

        private void UpdateSetting(UEyeModeValueSetting ueyeSetting, string setting,
            Func<string> defaultValue = null)
        {
            if (setting is not null)
            {
                SetModeValue(ueyeSetting, setting);
            }
            else if (defaultValue is not null)
            {
                SetModeValue(ueyeSetting, defaultValue());
            }
        }

        public unsafe int GetExposureRange(ref double dblMinExp, ref double dblMaxExp, ref double dblInterExp)
        {
            var values = new double[3];
            fixed (double* valuesPointer = values)
            {
                // The camera fills three doubles in the order minimum, maximum, increment, with
                // the buffer size given as 3 x 8 = 24 bytes.
                var res = _api.is_Exposure(Handle, uEye.IS_EXPOSURE_CMD_GET_EXPOSURE_RANGE, valuesPointer,
                    (uint) (3 * Marshal.SizeOf<double>(dblMinExp)));
                // On failure the ref outputs keep their incoming values, and the status is
                // returned rather than thrown.
                if (res != uEye.IS_SUCCESS)
                {
                    return res;
                }

                dblMinExp = values[0];
                dblMaxExp = values[1];
                dblInterExp = values[2];
                return res;
            }
        }

        public unsafe int GetPixelClockRange(ref uint dblMinExp, ref uint dblMaxExp, ref uint dblInterExp)
        {
            var values = new uint[3];
            fixed (uint* valuesPointer = values)
            {
                // The camera fills three uints in the order minimum, maximum, increment, which is
                // 12 bytes. As with the exposure range, the outputs stay untouched on failure.
                var res = _api.is_PixelClock(Handle, uEye.IS_PIXELCLOCK_CMD_GET_RANGE, valuesPointer,
                    (uint) (3 * Marshal.SizeOf<uint>(dblMinExp)));
                if (res != uEye.IS_SUCCESS)
                {
                    return res;
                }

                dblMinExp = values[0];
                dblMaxExp = values[1];
                dblInterExp = values[2];
                return res;
            }
        }

        public unsafe int GetExposureFineIncrementRange(ref double dblMinExp, ref double dblMaxExp,
            ref double dblInterExp)
        {
            var values = new double[3];
            fixed (double* valuesPointer = values)
            {
                // This fills the same minimum, maximum, increment layout from the fine-increment
                // command. GetDoubleSettingRange uses it when IsFineExposureControlSupported is
                // true.
                var res = _api.is_Exposure(Handle, uEye.IS_EXPOSURE_CMD_GET_FINE_INCREMENT_RANGE, valuesPointer,
                    (uint) (3 * Marshal.SizeOf<double>(dblMinExp)));
                if (res != uEye.IS_SUCCESS)
                {
                    return res;
                }

                dblMinExp = values[0];
                dblMaxExp = values[1];
                dblInterExp = values[2];
                return res;
            }
        }

        public unsafe int ExposureSupportedMode
        {
            get
            {
                uint values = 0;
                uint* valuesPointer = &values;
                // This is the same caps query IsFineExposureControlSupported uses, but here a
                // failure throws, and the whole word is returned uncached.
                var res = _api.is_Exposure(Handle, uEye.IS_EXPOSURE_CMD_GET_CAPS, valuesPointer,
                    (uint) Marshal.SizeOf<uint>(values));
                UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed, nameof(_api.is_Exposure), res);
                return (int) values;
            }
        }


        public unsafe MinMaxIncValue<uint> EdgeEnhancementRange
        {
            get
            {
                var values = new uint[3];
                fixed (uint* valuesPointer = values)
                {
                    // The range arrives in the order minimum, maximum, increment, and a failing
                    // query throws.
                    var res = _api.is_EdgeEnhancement(Handle, uEye.IS_EDGE_EN_CMD_GET_RANGE, valuesPointer,
                        (uint) (3 * Marshal.SizeOf<uint>()));
                    UEyeError.ThrowExceptionForError(_api, Handle, VideoErrorEnum.InternalError_GetValueFailed,
                        nameof(_api.is_PixelClock), res);
                    return new MinMaxIncValue<uint>(values[0], values[1], values[2]);
                }
            }
        }

        public unsafe int SetExposureLongTerm(double dEnable)
        {
            double* pData = &dEnable;
            // The parameter's own address is passed, and the native status is returned to the
            // caller unchecked.
            return _api.is_Exposure(Handle, uEye.IS_EXPOSURE_CMD_SET_LONG_EXPOSURE_ENABLE, pData,
                (uint) Marshal.SizeOf(dEnable));
        }

        public int GetSupportedHardwareGamma()
        {
            return SetHardwareGamma(uEye.IS_GET_HW_SUPPORTED_GAMMA);
        }

        public unsafe int GetAoiSize(ref int nPosX, ref int nPosY, ref int nWidth, ref int nHeight)
        {
            var rectAoI = new IS_RECT();
            var ptrAOI = &rectAoI;
            var CheckResult = _api.is_AOI(Handle, uEye.IS_AOI_IMAGE_GET_AOI, ptrAOI,
                (uint) Marshal.SizeOf(rectAoI));
            // The four outputs are written only on success, and the status is returned either way.
            if (CheckResult == uEye.IS_SUCCESS)
            {
                nPosX = rectAoI.s32X;
                nPosY = rectAoI.s32Y;
                nWidth = rectAoI.s32Width;
                nHeight = rectAoI.s32Height;
            }

            return CheckResult;
        }

        unsafe int SetAoiSize(ref IS_RECT rectAOI, bool correctAOItoCameraSupported = true)
        {
            if (correctAOItoCameraSupported)
            {
                var size = new IS_SIZE_2D();
                // The results of the minimum-size, increment and position queries are not checked,
                // so a failed query leaves its struct zero-initialised.
                _api.is_AOI(Handle, uEye.IS_AOI_IMAGE_GET_SIZE_MIN, &size, (uint) Marshal.SizeOf(size));
                var sizeMax = new IS_SIZE_2D();

                // Only the maximum size has a fallback: the sensor's maximum width and height from
                // the constructor.
                if (_api.is_AOI(Handle, uEye.IS_AOI_IMAGE_GET_SIZE_MAX, &sizeMax, (uint) Marshal.SizeOf(sizeMax)) !=
                    uEye.IS_SUCCESS)
                {
                    sizeMax.s32Width = (int) _sensorInfo.nMaxWidth;
                    sizeMax.s32Height = (int) _sensorInfo.nMaxHeight;
                }

                var sizeInc = new IS_SIZE_2D();
                _api.is_AOI(Handle, uEye.IS_AOI_IMAGE_GET_SIZE_INC, &sizeInc, (uint) Marshal.SizeOf(sizeInc));
                var posMin = new IS_POINT_2D();
                _api.is_AOI(Handle, uEye.IS_AOI_IMAGE_GET_POS_MIN, &posMin, (uint) Marshal.SizeOf(posMin));
                var posInc = new IS_POINT_2D();
                _api.is_AOI(Handle, uEye.IS_AOI_IMAGE_GET_POS_INC, &posInc, (uint) Marshal.SizeOf(posInc));

                // The fitted rectangle replaces the caller's ref argument, so the caller sees the
                // corrected AOI whatever the set call returns.
                rectAOI = UEyeAoi.FitToCamera(rectAOI, new UEyeAoiLimits(size, sizeMax, sizeInc, posMin, posInc));
            }

            // The ref parameter is pinned so its address can be passed to the native set call.
            fixed (IS_RECT* ptrAOI = &rectAOI)
            {
                return _api.is_AOI(Handle, uEye.IS_AOI_IMAGE_SET_AOI, ptrAOI, (uint) Marshal.SizeOf(rectAOI));
            }
        }

        public int GetImageWidth()
        {
            int dummy_x = 0;
            int dummy_y = 0;
            int width = 0;
            int height = 0;
            // The status is ignored, so a failed query returns 0, the starting value of width.
            GetAoiSize(ref dummy_x, ref dummy_y, ref width, ref height);
            return width;
        }

        public int GetImageHeight()
        {
            int dummy_x = 0;
            int dummy_y = 0;
            int width = 0;
            int height = 0;
            // The status is ignored here as well, and a failure yields 0.
            GetAoiSize(ref dummy_x, ref dummy_y, ref width, ref height);
            return height;
        }

        public unsafe bool isAutoShutterEnabled()
        {
            double val = 0;
            double pval1 = 0;
            // There is no capability check and no status check. A failing call leaves val at 0,
            // which reads as disabled.
            _api.is_SetAutoParameter(Handle, uEye.IS_GET_ENABLE_AUTO_SHUTTER, &val, &pval1);
            if (Math.Abs(val - 1) < 0.1) return true;
            return false;
        }

        public int SetHardwareGamma(double enable)
        {
            // Any input within 0.1 of IS_SET_HW_GAMMA_ON sends that constant, and every other
            // input sends 0.
            var params_ = Math.Abs(enable - uEye.IS_SET_HW_GAMMA_ON) < 0.1 ? uEye.IS_SET_HW_GAMMA_ON : 0;
            return _api.is_SetHardwareGamma(Handle, (int) params_);
        }

        public unsafe int GetImageSize(ref int xSize, ref int ySize)
        {
            var rectAOI = new IS_RECT();
            var ptrAOI = &rectAOI;
            // This makes the same AOI query as GetAoiSize but returns only width and height. The
            // outputs are written only on success.
            var CheckResult = _api.is_AOI(Handle, uEye.IS_AOI_IMAGE_GET_AOI, ptrAOI,
                (uint) Marshal.SizeOf(rectAOI));
            if (CheckResult == uEye.IS_SUCCESS)
            {
                xSize = rectAOI.s32Width;
                ySize = rectAOI.s32Height;
            }

            return CheckResult;
        }

        public double GetCurrentSettingsMaxFps()
        {
            // This is the configured frame rate, which reads 0 during or after disposal.
            return FrameRate;
        }

        public double GetCurrentFrameRate()
        {
            // This is the measured rate from is_GetFramesPerSecond.
            return this.CurrentFrameRate;
        }

        public unsafe int GetFrameRateRange(ref double min, ref double max, ref double minInc)
        {
            // An invalid handle returns the error code without touching the outputs.
            if (Handle.IsInvalid)
            {
                return uEye.IS_INVALID_CAMERA_HANDLE;
            }
            double minFrameTimeSeconds = 1d;
            double maxFrameTimeSeconds = 1d;
            double intervalSeconds = 1d;
            int error = _api.is_GetFrameTimeRange(Handle, &minFrameTimeSeconds, &maxFrameTimeSeconds,
                &intervalSeconds);
            // Frame times in seconds are inverted into rates. A minimum frame time of 0.02 s gives
            // a maximum of 50 fps, and a maximum frame time of 2 s gives a minimum of 0.5 fps. The
            // outputs are written even when error is non-zero, and GetDoubleSettingRange throws on
            // that error.
            max = 1d / minFrameTimeSeconds;
            min = 1d / maxFrameTimeSeconds;
            minInc = 1d / (min + intervalSeconds);
            return error;
        }

        #region IDisposable Support

        /// <summary>
        /// Set while Dispose runs and kept set afterwards. The frame-rate getters check it together
        /// with _isDisposed so they return 0 instead of calling the native API.
        /// </summary>
        private bool _isDisposing;
        /// <summary>
        /// Serialises the Get*, Set* and mode methods. The individual properties do not take it
        /// themselves.
        /// </summary>
        private readonly Lock _syncRoot = new Lock();

        ~UEyeCameraOpenScope()
        {
            // The finalizer passes false, so only the flags are set and the handle is not touched
            // from the finalizer thread.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool isDisposing)
        {
            try
            {
                // A second call returns at once, but the finally block still runs and keeps both
                // flags set.
                if (_isDisposed)
                    return;

                _isDisposing = true;
                if (isDisposing)
                {
                    _handle.Dispose();
                }
            }
            finally
            {
                // Both flags are set in finally, so even if disposing the handle throws, the
                // instance counts as disposed and later calls do not retry.
                _isDisposing = _isDisposed = true;
            }
        }

        #endregion IDisposable Support
    }
}
