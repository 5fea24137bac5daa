/*
 * Wraps one GigE camera reached through the Pv driver API. Open reads the camera's info, opens it
 * with master access, reads the sensor size, loads a stored profile, applies the stored settings
 * and a bandwidth budget, then ties the camera clock to the system clock. Each camera setting is a
 * typed setting object that callers can also reach by enum key through the dictionaries.
 * CaptureStart, EnqueueFrame and GetSystemTimeForFrame then queue frames and turn their camera
 * timestamps into system time. Most driver calls run under a lock on the instance, and driver
 * error codes are mostly turned into VideoExceptionProsilicaGigE.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using TelnoRen.Common;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Math;
using TelnoRen.Utilities.Time;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.Prosilica.GigE.Error;
using TelnoRen.Video.Prosilica.GigE.Interop;

namespace TelnoRen.Video.Prosilica.GigE
{
    /// <summary>
    /// Serves both configurator interfaces from one object, so settings written through either one
    /// reach the same camera handle and setting objects.
    /// </summary>
    public class ProsilicaGigECamera : IProsilicaGigEConfigurator, IVideoSourceConfigurator
    {
        private readonly ISCLogger _logger;
        private readonly VideoSourceProsilicaGigE _videoSource;
        /// <summary>
        /// Sampled just before and just after a TimeStampReset, so that camera clock ticks can be
        /// placed on this clock's time base.
        /// </summary>
        private readonly IPrecisionClock _systemClock;

        /// <summary>
        /// The three dictionaries map enum keys to setting objects. Only AddSettingsHandler writes
        /// to them, and every lookup method below throws ArgumentOutOfRangeException for a key that
        /// was never added.
        /// </summary>
        private readonly Dictionary<ProsilicaModeValueSetting, ProsilicaGigESettingEnumValue> _settingsDictModes
            = new Dictionary<ProsilicaModeValueSetting, ProsilicaGigESettingEnumValue>();
        private readonly Dictionary<ProsilicaUIntValueSetting, ProsilicaGigESettingUIntValue> _settingsDictUint
            = new Dictionary<ProsilicaUIntValueSetting, ProsilicaGigESettingUIntValue>();
        private readonly Dictionary<ProsilicaFloatValueSetting, ProsilicaGigESettingFloatValue> _settingsDictFloat
            = new Dictionary<ProsilicaFloatValueSetting, ProsilicaGigESettingFloatValue>();

        /// <summary>
        /// Bytes per frame as last read from TotalBytesPerFrame. Only UpdateFrameSize changes it,
        /// through the private setter.
        /// </summary>
        private uint _frameSize;
        /// <summary>
        /// Driver handle written by CameraOpen in Open and passed to every later driver call. It
        /// has no meaning until Open has succeeded.
        /// </summary>
        public uint Handle;

        public uint FrameSize
        {
            get { return _frameSize; }
            private set
            {
                // Raises FrameSizeChanged on every assignment, even when the size has not changed.
                // The handler runs on the thread that updated the size, which during Open is
                // inside the instance lock.
                _frameSize = value; if (FrameSizeChanged != null)
                {
                    FrameSizeChanged();
                }
            }
        }

        /// <summary>
        /// Filled by GetInfo. Before that, only UniqueId is set, in the constructor.
        /// </summary>
        public tPvCameraInfoEx Info;
        public IPAddress IpAddress;
        /// <summary>
        /// Filled by GetInfo together with Info.
        /// </summary>
        public tPvIpSettings IpSettings;

        /// <summary>
        /// Volatile, so callers such as GetCurrentFrameRate can read the flag without the lock and
        /// still see what Open and Close wrote under it.
        /// </summary>
        public volatile bool IsOpen;
        /// <summary>
        /// Camera tick zero maps onto this value. GetSystemTimeForFrame adds each frame's tick
        /// offset to it.
        /// </summary>
        public TimeSpan SystemTimeCameraClockStart; // System.TimeSpan representing relative time when TimeStampReset was run
        private string _ip;
        /// <summary>
        /// Sensor size, read once in Open. It bounds the region offsets and sizes.
        /// </summary>
        private uint _sensorWidth;
        private uint _sensorHeight;

        /// <summary>
        /// Builds the typed setting objects. Each one gets its camera attribute name, its enum key
        /// and this instance. Some get step sizes and limit overrides, and the region settings get
        /// the sanitizing callbacks defined below.
        /// </summary>
        public ProsilicaGigECamera(VideoSourceProsilicaGigE videoSource, IPrecisionClock systemClock, ISCLogger logger)
        {
            LogProperties = videoSource.SettingsProsilicaGigE.LogProperties;
            _videoSource = videoSource;
            _systemClock = systemClock;
            _logger = logger;

            // The video source identifier has to convert to a number. That number becomes the
            // unique id that GetInfo and Open use to find the camera.
            Info.UniqueId = Convert.ToUInt32(_videoSource.Identifier);

            PixelFormat = new ProsilicaGigESettingEnumValue("PixelFormat", ProsilicaModeValueSetting.PixelFormat, this);

            FrameRate = new ProsilicaGigESettingFloatValue("FrameRate", ProsilicaFloatValueSetting.FrameRate, this)
            {
                Increment = 1
            };

            ExposureMode = new ProsilicaGigESettingEnumValue("ExposureMode", ProsilicaModeValueSetting.ExposureMode, this);
            // Exposure is capped at 10000 and moves in steps of 25. The auto-exposure min and max
            // below reuse the same cap.
            ExposureValue = new ProsilicaGigESettingUIntValue("ExposureValue", ProsilicaUIntValueSetting.ExposureValue, this)
            {
                OverrideMax = 10000,
                Increment = 25
            };
            ExposureAutoTolerance = new ProsilicaGigESettingUIntValue("ExposureAutoAdjustTol", ProsilicaUIntValueSetting.ExposureAutoTolerance, this);
            ExposureAutoAlgorithm = new ProsilicaGigESettingEnumValue("ExposureAutoAlg", ProsilicaModeValueSetting.ExposureAutoAlgorithmMode, this);
            ExposureAutoMax = new ProsilicaGigESettingUIntValue("ExposureAutoMax", ProsilicaUIntValueSetting.ExposureAutoMax, this)
            {
                OverrideMax = ExposureValue.OverrideMax
            };
            ExposureAutoMin = new ProsilicaGigESettingUIntValue("ExposureAutoMin", ProsilicaUIntValueSetting.ExposureAutoMin, this)
            {
                OverrideMax = ExposureValue.OverrideMax
            };
            ExposureAutoOutliers = new ProsilicaGigESettingUIntValue("ExposureAutoOutliers", ProsilicaUIntValueSetting.ExposureAutoOutliers, this);
            ExposureAutoRate = new ProsilicaGigESettingUIntValue("ExposureAutoRate", ProsilicaUIntValueSetting.ExposureAutoRate, this);
            ExposureAutoTarget = new ProsilicaGigESettingUIntValue("ExposureAutoTarget", ProsilicaUIntValueSetting.ExposureAutoTarget, this);

            GainMode = new ProsilicaGigESettingEnumValue("GainMode", ProsilicaModeValueSetting.GainMode, this);
            GainValue = new ProsilicaGigESettingUIntValue("GainValue", ProsilicaUIntValueSetting.GainValue,this)
            {
                Increment = 1
            };
            GainAutoTolerance = new ProsilicaGigESettingUIntValue("GainAutoAdjustTol", ProsilicaUIntValueSetting.GainAutoTolerance, this);
            GainAutoMax = new ProsilicaGigESettingUIntValue("GainAutoMax", ProsilicaUIntValueSetting.GainAutoMax, this);
            GainAutoMin = new ProsilicaGigESettingUIntValue("GainAutoMin", ProsilicaUIntValueSetting.GainAutoMin, this);
            GainAutoOutliers = new ProsilicaGigESettingUIntValue("GainAutoOutliers", ProsilicaUIntValueSetting.GainAutoOutliers, this);
            GainAutoRate = new ProsilicaGigESettingUIntValue("GainAutoRate", ProsilicaUIntValueSetting.GainAutoRate, this);
            GainAutoTarget = new ProsilicaGigESettingUIntValue("GainAutoTarget", ProsilicaUIntValueSetting.GainAutoTarget, this);
    
            WhiteBalanceMode = new ProsilicaGigESettingEnumValue("WhitebalMode", ProsilicaModeValueSetting.WhiteBalance, this);
            WhiteBalanceBlueValue = new ProsilicaGigESettingUIntValue("WhitebalValueBlue", ProsilicaUIntValueSetting.WhiteBalanceBlueValue, this)
            {
                Increment = 1
            };
            WhiteBalanceRedValue = new ProsilicaGigESettingUIntValue("WhitebalValueRed", ProsilicaUIntValueSetting.WhiteBalanceRedValue, this)
            {
                Increment = 1
            };
            WhiteBalanceAutoTolerance = new ProsilicaGigESettingUIntValue("WhitebalAutoAdjustTol", ProsilicaUIntValueSetting.WhiteBalanceAutoTolerance, this);
            WhiteBalanceAutoRate = new ProsilicaGigESettingUIntValue("WhitebalAutoRate", ProsilicaUIntValueSetting.WhiteBalanceAutoRate, this);

            // Region offsets and sizes move in steps of 16. The offsets use SanitizeXYRegion as
            // their post-change check, the sizes use SanitizeWidthHeightRegion, and the sizes have
            // a floor of 16.
            RegionX = new ProsilicaGigESettingUIntValue("RegionX", ProsilicaUIntValueSetting.RegionX, this)
            {
                Increment = 16,
                ValuePostChangeCheck = SanitizeXYRegion
            };
            RegionY = new ProsilicaGigESettingUIntValue("RegionY", ProsilicaUIntValueSetting.RegionY, this)
            {
                Increment = 16,
                ValuePostChangeCheck = SanitizeXYRegion
            };
            RegionWidth = new ProsilicaGigESettingUIntValue("Width", ProsilicaUIntValueSetting.RegionWidth, this)
            {
                Increment = 16,
                OverrideMin = 16,
                ValuePostChangeCheck = SanitizeWidthHeightRegion
            };
            RegionHeight = new ProsilicaGigESettingUIntValue("Height", ProsilicaUIntValueSetting.RegionHeight, this)
            {
                Increment = 16,
                OverrideMin = 16,
                ValuePostChangeCheck = SanitizeWidthHeightRegion
            };
            EdgeFilter = new ProsilicaGigESettingEnumValue("EdgeFilter", ProsilicaModeValueSetting.EdgeFilter, this);
        }


        public ProsilicaGigESettingEnumValue PixelFormat { get; private set; }

        /// <summary>
        /// The lookup methods from here on share one pattern: find the setting object by its enum
        /// key, then read or write through it.
        /// </summary>
        public string GetModeValue(ProsilicaModeValueSetting setting)
        {
            ProsilicaGigESettingEnumValue value;
            if (_settingsDictModes.TryGetValue(setting, out value))
            {
                return value.Value;
            }
            throw new ArgumentOutOfRangeException("setting");
        }

        /// <summary>
        /// Answers by asking the camera through CheckIfSettingExists, so it needs a valid Handle.
        /// </summary>
        public bool GetModeSettingExists(ProsilicaModeValueSetting setting)
        {
            ProsilicaGigESettingEnumValue value;
            if (_settingsDictModes.TryGetValue(setting, out value))
            {
                return CheckIfSettingExists(value.SettingName);
            }
            throw new ArgumentOutOfRangeException("setting");
        }

        /// <summary>
        /// Returns the list of values that the setting object reports for this mode.
        /// </summary>
        public ReadOnlyCollection<string> GetModeValueRange(ProsilicaModeValueSetting setting)
        {
            ProsilicaGigESettingEnumValue value;
            if (_settingsDictModes.TryGetValue(setting, out value))
            {
                return value.AvailableValues;
            }
            throw new ArgumentOutOfRangeException("setting");
        }

        public void SetModeValue(ProsilicaModeValueSetting setting, string value)
        {
            ProsilicaGigESettingEnumValue gigESettingEnumValue;
            if (_settingsDictModes.TryGetValue(setting, out gigESettingEnumValue))
            {
                gigESettingEnumValue.Value = value;
                return;
            }
            throw new ArgumentOutOfRangeException("setting");
        }

        /// <summary>
        /// Float ranges include an increment. The uint equivalent further down returns only a min
        /// and a max.
        /// </summary>
        public MinMaxIncValue<float> GetFloatSettingRange(ProsilicaFloatValueSetting setting)
        {
            ProsilicaGigESettingFloatValue value;
            if (_settingsDictFloat.TryGetValue(setting, out value))
            {
                return value.MinMaxIncRange;
            }
            throw new ArgumentOutOfRangeException("setting");
        }

        /// <summary>
        /// Assigning Value hands the new value to the setting object, keyed by the enum.
        /// </summary>
        public void SetFloatSettingValue(ProsilicaFloatValueSetting setting, float value)
        {
            ProsilicaGigESettingFloatValue gigESettingEnumValue;
            if (_settingsDictFloat.TryGetValue(setting, out gigESettingEnumValue))
            {
                gigESettingEnumValue.Value = value;
                return;
            }
            throw new ArgumentOutOfRangeException("setting");
        }

        /// <summary>
        /// Same existence check as for the mode settings, using the float setting's attribute name.
        /// </summary>
        public bool GetFloatSettingExists(ProsilicaFloatValueSetting setting)
        {
            ProsilicaGigESettingFloatValue value;
            if (_settingsDictFloat.TryGetValue(setting, out value))
            {
                return CheckIfSettingExists(value.SettingName);
            }
            throw new ArgumentOutOfRangeException("setting");
        }

        public float GetFloatSettingValue(ProsilicaFloatValueSetting setting)
        {
            ProsilicaGigESettingFloatValue value;
            if (_settingsDictFloat.TryGetValue(setting, out value))
            {
                return value.Value;
            }
            throw new ArgumentOutOfRangeException("setting");
        }

        /// <summary>
        /// Returns MinMaxRange, so any OverrideMin or OverrideMax set on the object feeds into what
        /// callers see here.
        /// </summary>
        public MinMaxIncValue<uint> GetIntSettingRange(ProsilicaUIntValueSetting setting)
        {
            ProsilicaGigESettingUIntValue value;
            if (_settingsDictUint.TryGetValue(setting, out value))
            {
                return value.MinMaxRange;
            }
            throw new ArgumentOutOfRangeException("setting");
        }

        public void SetUIntSettingValue(ProsilicaUIntValueSetting setting, uint value)
        {
            ProsilicaGigESettingUIntValue gigESettingEnumValue;
            if (_settingsDictUint.TryGetValue(setting, out gigESettingEnumValue))
            {
                gigESettingEnumValue.Value = value;
                return;
            }
            throw new ArgumentOutOfRangeException("setting");
        }

        public uint GetIntSettingValue(ProsilicaUIntValueSetting setting)
        {
            ProsilicaGigESettingUIntValue value;
            if (_settingsDictUint.TryGetValue(setting, out value))
            {
                return value.Value;
            }
            throw new ArgumentOutOfRangeException("setting");
        }

        /// <summary>
        /// Same existence check, using the uint setting's attribute name.
        /// </summary>
        public bool GetUIntSettingExists(ProsilicaUIntValueSetting setting)
        {
            ProsilicaGigESettingUIntValue value;
            if (_settingsDictUint.TryGetValue(setting, out value))
            {
                return CheckIfSettingExists(value.SettingName);
            }
            throw new ArgumentOutOfRangeException("setting");
        }


        public ProsilicaGigESettingFloatValue FrameRate { get; private set; }
        public ProsilicaGigESettingEnumValue GainMode { get; private set; }
        public ProsilicaGigESettingUIntValue GainValue { get; private set; }
        public ProsilicaGigESettingUIntValue GainAutoMin { get; private set; }
        public ProsilicaGigESettingUIntValue GainAutoMax { get; private set; }
        public ProsilicaGigESettingUIntValue GainAutoOutliers { get; private set; }
        public ProsilicaGigESettingUIntValue GainAutoRate { get; private set; }
        public ProsilicaGigESettingUIntValue GainAutoTarget { get; private set; }
        public ProsilicaGigESettingUIntValue GainAutoTolerance { get; private set; }
        public ProsilicaGigESettingEnumValue ExposureMode { get; private set; }
        public ProsilicaGigESettingUIntValue ExposureValue { get; private set; }
        public ProsilicaGigESettingUIntValue ExposureAutoMin { get; private set; }
        public ProsilicaGigESettingUIntValue ExposureAutoMax { get; private set; }
        public ProsilicaGigESettingEnumValue ExposureAutoAlgorithm { get; private set; }
        public ProsilicaGigESettingUIntValue ExposureAutoTolerance { get; private set; }
        public ProsilicaGigESettingUIntValue ExposureAutoOutliers { get; private set; }
        public ProsilicaGigESettingUIntValue ExposureAutoRate { get; private set; }
        public ProsilicaGigESettingUIntValue ExposureAutoTarget { get; private set; }
        public ProsilicaGigESettingEnumValue WhiteBalanceMode { get; private set; }
        public ProsilicaGigESettingUIntValue WhiteBalanceRedValue { get; private set; }
        public ProsilicaGigESettingUIntValue WhiteBalanceBlueValue { get; private set; }
        public ProsilicaGigESettingUIntValue WhiteBalanceAutoRate { get; private set; }
        public ProsilicaGigESettingUIntValue WhiteBalanceAutoTolerance { get; private set; }
        public ProsilicaGigESettingUIntValue RegionX { get; private set; }
        public ProsilicaGigESettingUIntValue RegionY { get; private set; }
        public ProsilicaGigESettingUIntValue RegionWidth { get; private set; }
        public ProsilicaGigESettingUIntValue RegionHeight { get; private set; }
        public ProsilicaGigESettingEnumValue EdgeFilter { get; private set; }

        /// <summary>
        /// Snaps both offsets down to a multiple of 16, then caps each size to the room left on
        /// that axis. For example, X = 100 or X = 111 both become 96. With a 1360-wide sensor,
        /// width may then reach 1264, so a width of 1280 is clamped to 1264. The method ends by
        /// re-reading the frame size.
        /// </summary>
        private void SanitizeXYRegion()
        {
            // Round to the nearest increment value of 16

            var x = RegionX.Value;
            if (x % 16 != 0)
            {
                RegionX.Value = x - (x % 16);
            }

            // The size limit is recomputed after the offset because a larger offset leaves less
            // room. The range is read back after OverrideMax has been changed.
            RegionWidth.OverrideMax = _sensorWidth - RegionX.Value;
            var widthRange = RegionWidth.MinMaxRange;
            RegionWidth.Value = MathUtils.Clamp(widthRange.Min, RegionWidth.Value, widthRange.Max);

            var y = RegionY.Value;
            if (y % 16 != 0)
            {
                RegionY.Value = y - (y % 16);
            }

            // Same treatment on the vertical axis. For example, a 1024-high sensor with Y at 208
            // allows heights up to 816.
            RegionHeight.OverrideMax = _sensorHeight - RegionY.Value;
            var heightRange = RegionHeight.MinMaxRange;
            RegionHeight.Value = MathUtils.Clamp(heightRange.Min, RegionHeight.Value, heightRange.Max);
            UpdateFrameSize();
        }

        public event Action FrameSizeChanged;

        /// <summary>
        /// Snaps width and height down to multiples of 16, then re-reads the frame size. For
        /// example, a width of 650 becomes 640.
        /// </summary>
        private void SanitizeWidthHeightRegion()
        {
            // Round to the nearest increment value of 16

            var width = RegionWidth.Value;
            if (width % 16 != 0)
            {
                RegionWidth.Value = width - (width % 16);
            }

            var height = RegionHeight.Value;
            if (height % 16 != 0)
            {
                RegionHeight.Value = height - (height % 16);
            }
            UpdateFrameSize();
        }

        /// <summary>
        /// Returns -1.0 when the camera is not open instead of throwing. When it is open, this is
        /// the camera's measured StatFrameRate, not the configured FrameRate.
        /// </summary>
        public double GetCurrentFrameRate()
        {
            if (!IsOpen)
            {
                return -1.0;
            }
            return GetFloatAttribute("StatFrameRate");
        }

        /// <summary>
        /// Camera clock ticks per second, read in SynchronizeClocks. GetSystemTimeForFrame divides
        /// by it, so it is only meaningful after Open or CaptureStart.
        /// </summary>
        public uint TimeStampFrequency { get; set; }

        /// <summary>
        /// Copied from settings in the constructor. When true, attribute and command calls are
        /// logged.
        /// </summary>
        public bool LogProperties { get; set; }

        public override string ToString()
        {
            return Info.CameraName + " (" + Info.UniqueId + ")";
        }

        /// <summary>
        /// Fetches camera info and IP settings by unique id, not by Handle, so it works before
        /// Open. Both calls run before either result is checked. If both fail, the info error is
        /// the one reported.
        /// </summary>
        public void GetInfo()
        {
            lock(this)
            {
                var infoErr = Pv.CameraInfoEx(Info.UniqueId, ref Info, (uint)Marshal.SizeOf(typeof(tPvCameraInfoEx)));
                var ipErr = Pv.CameraIpSettingsGet(Info.UniqueId, ref IpSettings);

                if (infoErr != tErr.eErrSuccess || ipErr != tErr.eErrSuccess)
                {
                    throw new VideoExceptionProsilicaGigE("ProsilicaGigECamera.GetInfo failed", infoErr != tErr.eErrSuccess ? infoErr : ipErr);
                }
            }
        }

        /// <summary>
        /// The order of steps matters: info, open, sensor size, region limits, settings, then clock
        /// sync. A failure anywhere closes the handle, clears IsOpen and rethrows, wrapped, with
        /// the camera name. The lock is reentrant, so the nested locked calls on this thread do not
        /// block.
        /// </summary>
        public void Open()
        {
            lock (this)
            {
                try
                {
                    GetInfo();

                    var result = Pv.CameraOpen(Info.UniqueId, tAccessFlags.eAccessMaster, out Handle);
                    if (result != tErr.eErrSuccess)
                    {
                        throw new VideoExceptionProsilicaGigE(result, "CameraOpen failed");
                    }

                    // IsOpen becomes true as soon as the handle is valid, before any settings are
                    // loaded.
                    IsOpen = true;

                    _sensorWidth = GetUIntAttribute("SensorWidth");
                    _sensorHeight = GetUIntAttribute("SensorHeight");
                    // Offsets stop 16 short of the sensor edge so the smallest 16-pixel region
                    // still fits. For example, a 1360 x 1024 sensor allows X up to 1344 and Y up
                    // to 1008.
                    RegionX.OverrideMax = _sensorWidth - 16;
                    RegionY.OverrideMax = _sensorHeight - 16;
                    RegionWidth.OverrideMax = _sensorWidth;
                    RegionHeight.OverrideMax = _sensorHeight;

                    LoadAvailableSettings();

                    LoadSettings();

                    SynchronizeClocks();

                } catch(Exception ex)
                {
                    Pv.CameraClose(Handle);
                    IsOpen = false;
                    throw new VideoExceptionProsilicaGigE("ProsilicaGigECamera. Failed to open camera " + this , ex);
                }

            }
        }

        private void LoadAvailableSettings()
        {
        }

        /// <summary>
        /// Reports EdgeFilter as absent for the three Bayer formats without asking the camera.
        /// Otherwise the driver decides: success means true, not-found means false, and any other
        /// error throws.
        /// </summary>
        public bool CheckIfSettingExists(string settingName)
        {
            // bayer formats don't support edge filter
            if (settingName == "EdgeFilter")
            {
                if (PixelFormat.Value == "Bayer8") return false;
                if (PixelFormat.Value == "Bayer12Packed") return false;
                if (PixelFormat.Value == "Bayer16") return false;
            }

            var result = Pv.AttrExists(Handle, settingName);

            if (result == tErr.eErrSuccess) return true;
            if (result == tErr.eErrNotFound) return false;
            throw new VideoExceptionProsilicaGigE(result, string.Format("ProsilicaGigECamera.CheckIfSettingExists: could not check if setting {0} exists ", settingName));
        }

        /// <summary>
        /// An explicit stored value wins. Without one, the fallback is applied only if the camera
        /// lists it, compared case-insensitively. With no fallback, or a null result, the value
        /// loaded from the profile stays. Any exception, including one from the existence check, is
        /// logged as a warning and swallowed, so one bad setting does not stop the rest.
        /// </summary>
        private void UpdateSettingSafely(ProsilicaGigESettingEnumValue cameraSetting, string setting, Func<string> fallbackValue = null)
        {
            try
            {
                // If it doesn't exist don't do anything
                if (!CheckIfSettingExists(cameraSetting.SettingName))
                {
                    return;
                }

                if (setting != null)
                {
                    cameraSetting.Value = setting;
                }
                else if (fallbackValue != null)
                {
                    var valueRange = cameraSetting.AvailableValues;
                    var value = fallbackValue();
                    if (value != null)
                    {
                        // For example, a fallback of "auto" is accepted when the camera lists
                        // "Auto". The fallback text is then written exactly as given.
                        var lowerValueList = valueRange.Select(a => a.ToLowerInvariant());
                        if (lowerValueList.Contains(value.ToLowerInvariant()))
                        {
                            cameraSetting.Value = value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "ProsilicaGigECamera.UpdateSettingSafely(): ");
            }
        }

        /// <summary>
        /// An explicit value is written unchanged. A fallback value is first clamped into the
        /// camera's float range: for example, a fallback of 120 against a range of 1 to 60 writes
        /// 60. Exceptions are logged, not thrown.
        /// </summary>
        private void UpdateSettingSafely(ProsilicaGigESettingFloatValue cameraSetting, float? setting, Func<float> fallbackValue = null)
        {
            try
            {
                // If it doesn't exist don't do anything
                if (!CheckIfSettingExists(cameraSetting.SettingName))
                {
                    return;
                }

                if (setting != null)
                {
                    cameraSetting.Value = (float)setting;
                }
                else if (fallbackValue != null)
                {
                    var value = fallbackValue();
                    var valueRange = cameraSetting.MinMaxIncRange;
                    cameraSetting.Value = MathUtils.Clamp(valueRange.Min, value, valueRange.Max);
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "ProsilicaGigECamera.UpdateSettingSafely(): ");
            }
        }

        /// <summary>
        /// Same rules as the float overload. Only the fallback is clamped, into MinMaxRange, and an
        /// explicit stored value is passed straight to the setting object.
        /// </summary>
        private void UpdateSettingSafely(ProsilicaGigESettingUIntValue cameraSetting, uint? setting, Func<uint> fallbackValue = null)
        {
            try
            {
                // If it doesn't exist don't do anything
                if (!CheckIfSettingExists(cameraSetting.SettingName))
                {
                    return;
                }

                if (setting != null)
                {
                    cameraSetting.Value = (uint)setting;
                }
                else if (fallbackValue != null)
                {
                    var value = fallbackValue();
                    var valueRange = cameraSetting.MinMaxRange;
                    cameraSetting.Value = MathUtils.Clamp(valueRange.Min, value, valueRange.Max);
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "ProsilicaGigECamera.UpdateSettingSafely(): ");
            }
        }

        /// <summary>
        /// Runs during Open with the handle live. The camera starts from a stored profile, then
        /// bandwidth and trigger basics are set, then per-setting values, then the bandwidth is
        /// tightened to fit the frame size. Optionally the result is saved to a profile, and
        /// finally the packet size is negotiated.
        /// </summary>
        private void LoadSettings()
        {
            var settings = _videoSource.SettingsProsilicaGigE;

            // With no profile named, the factory configuration is loaded; otherwise the named
            // profile is loaded. Either way the camera starts from a known stored state before the
            // values below override it.
            if (settings.LoadSettingsFromCameraProfile == null)
            {
                SetEnumAttribute("ConfigFileIndex", "Factory");
                RunCommand("ConfigFileLoad");
            }
            else if (settings.LoadSettingsFromCameraProfile != null)
            {
                SetEnumAttribute("ConfigFileIndex", settings.LoadSettingsFromCameraProfile);
                RunCommand("ConfigFileLoad");
            }

            SetEnumAttribute("BandwidthCtrlMode", "StreamBytesPerSecond"); // configures target bandwidth used by streaming channel

            try
            {
                // Bandwidth starts at the camera's maximum. It is narrowed later, once the frame
                // size is known, and a failure here only logs a warning.
                var bandwidthRange = GetUIntAttributeRange("StreamBytesPerSecond");
                SetUIntAttribute("StreamBytesPerSecond", bandwidthRange.Max);
            }
            catch(Exception ex)
            {
                _logger.WarnFormat("ProsilicaGigECamera.Open: failed to set StreamBytesPerSecond: " + ex);
            }

            SetEnumAttribute("FrameStartTriggerMode", "FixedRate"); // configures the camera to capture frames at a fixed rate

            // Set packet size, waiting until now so default bandwidth has been set 
            try
            {
                // Set max packet size, 8228 bytes is a big enough MTU for nic card/switches/cable
                SetUIntAttribute("PacketSize", 8228);
            }
            catch(Exception ex)
            {
                _logger.WarnFormat("ProsilicaGigECamera.Open: failed to set packetsize: " + ex);
            }

            // EdgeFilter's existence check reads PixelFormat.Value as it stands at this point,
            // before the pixel format further down is applied.
            UpdateSettingSafely(EdgeFilter, settings.EdgeFilter, () => "Sharpen1");
            UpdateSettingSafely(GainMode, settings.GainMode, () => "Auto");
            UpdateSettingSafely(GainValue, settings.GainValue);
            UpdateSettingSafely(GainAutoMin, settings.GainAutoMin);
            // The fallback of 21 is clamped into the camera's GainAutoMax range before it is
            // written.
            UpdateSettingSafely(GainAutoMax, settings.GainAutoMax, () => 21);
            UpdateSettingSafely(GainAutoOutliers, settings.GainAutoOutliers);
            UpdateSettingSafely(GainAutoRate, settings.GainAutoRate);
            UpdateSettingSafely(GainAutoTarget, settings.GainAutoTarget);
            UpdateSettingSafely(GainAutoTolerance, settings.GainAutoTolerance);
            UpdateSettingSafely(ExposureMode, settings.ExposureMode, () => "Auto");
            UpdateSettingSafely(ExposureValue, settings.ExposureValue, () => 2000);
            // The fallback is one million divided by the top of the frame-rate range, clamped into
            // range. For example, a top rate of 30 gives 33333.
            UpdateSettingSafely(ExposureAutoMax, settings.ExposureAutoMax, () => (uint)(1.0e6 / FrameRate.MinMaxIncRange.Max)); // this addresses the flickering at higher frame rates
            UpdateSettingSafely(ExposureAutoMin, settings.ExposureAutoMin);
            UpdateSettingSafely(ExposureAutoAlgorithm, settings.ExposureAutoAlgorithm);
            UpdateSettingSafely(ExposureAutoOutliers, settings.ExposureAutoOutliers);
            UpdateSettingSafely(ExposureAutoRate, settings.ExposureAutoRate);
            UpdateSettingSafely(ExposureAutoTarget, settings.ExposureAutoTarget);
            UpdateSettingSafely(ExposureAutoTolerance, settings.ExposureAutoTolerance);
            UpdateSettingSafely(WhiteBalanceMode, settings.WhiteBalanceMode, () => "Auto");
            UpdateSettingSafely(WhiteBalanceBlueValue, settings.WhiteBalanceBlueValue);
            UpdateSettingSafely(WhiteBalanceRedValue, settings.WhiteBalanceRedValue);
            UpdateSettingSafely(WhiteBalanceAutoRate, settings.WhiteBalanceAutoRate);
            UpdateSettingSafely(WhiteBalanceAutoTolerance, settings.WhiteBalanceAutoTolerance);
            UpdateSettingSafely(RegionX, settings.RegionX);
            UpdateSettingSafely(RegionY, settings.RegionY);
            // With no stored size, the region falls back to the full sensor width or height, read
            // fresh from the camera.
            UpdateSettingSafely(RegionWidth, settings.RegionWidth, () => GetUIntAttribute("SensorWidth"));
            UpdateSettingSafely(RegionHeight, settings.RegionHeight, () => GetUIntAttribute("SensorHeight"));
            // The fallback picks Bayer8 if the camera lists it, otherwise Mono8, using
            // MatchWithEnum's loose name match. A null return leaves the format unchanged, and
            // UpdateSettingSafely also checks the name against the camera's list.
            UpdateSettingSafely(PixelFormat, settings.PixelFormat, () =>
            {
                var supportedFormats = MatchWithEnum<tImageFormat>(GetEnumAttributeRange("PixelFormat"));
                if (supportedFormats.Contains(tImageFormat.eFmtBayer8))
                {
                    return ProsilicaGigEPixelFormatHelper.GetName(tImageFormat.eFmtBayer8);
                }
                if (supportedFormats.Contains(tImageFormat.eFmtMono8))
                {
                    return ProsilicaGigEPixelFormatHelper.GetName(tImageFormat.eFmtMono8);
                }
                _logger.WarnFormat("ProsilicaGigECamera.Open: camera does not have a supported pixel format, not setting any.");
                return null;
            });
            // With no stored frame rate, the camera runs at the top of its frame-rate range.
            UpdateSettingSafely(FrameRate, settings.FrameRate, () => FrameRate.MinMaxIncRange.Max);

            // This needs to have all other settings setup first since it depends on
            // all of them to compute it
            try
            {
                UpdateFrameSize();

                // Set StreamBytesPerSecond to be 10% more than required, to account for Prosilica bandwidth overhead miscalculations
                var bandwidth = (uint)Math.Ceiling(1.1 * FrameRate.MinMaxIncRange.Max * FrameSize);
                var bandwidthRange = GetUIntAttributeRange("StreamBytesPerSecond");
                bandwidth = MathUtils.Clamp(bandwidthRange.Min, bandwidth, bandwidthRange.Max);
                SetUIntAttribute("StreamBytesPerSecond", bandwidth);
            }
            catch(Exception ex)
            {
                _logger.WarnFormat("ProsilicaGigECamera.Open: failed to set StreamBytesPerSecond: " + ex);
            }

            // The save happens after every value above has been applied, so the saved profile
            // holds them. The packet size negotiated below is not part of it.
            if (settings.SaveSettingsToCameraProfile != null)
            {
                SetEnumAttribute("ConfigFileIndex", settings.SaveSettingsToCameraProfile);
                RunCommand("ConfigFileSave");
            }

            //  Let camera update packetsize
            try
            {
                // Asks the driver to settle on a packet size no larger than 8228 bytes, then logs
                // the value it chose. Any error is only logged.
                if (!settings.SkipAutoAdjustPacketSize)
                {
                    var result = Pv.CaptureAdjustPacketSize(Handle, 8228);
                    if (result != tErr.eErrSuccess)
                    {
                        throw new VideoExceptionProsilicaGigE(result, string.Format("CaptureAdjustPacketSize failed"));
                    }
                    var packetSize = GetUIntAttribute("PacketSize");
                    _logger.Info("ProsilicaGigECamera.Open: Did CaptureAdjustPacketSize, set to " + packetSize);
                }
            }
            catch(Exception ex)
            {
                _logger.WarnFormat("ProsilicaGigECamera.Open: failed CaptureAdjustPacketSize "+ex);
            }
        }

        /// <summary>
        /// TotalBytesPerFrame depends on region and pixel format, so this runs after any of them
        /// change. The setter raises FrameSizeChanged.
        /// </summary>
        private void UpdateFrameSize()
        {
            FrameSize = GetUIntAttribute("TotalBytesPerFrame");
        }

        /// <summary>
        /// Reads the tick rate, then times a TimeStampReset against the system clock and records
        /// the midpoint as the system time of camera tick zero. Open and CaptureStart both call it
        /// inside the instance lock.
        /// </summary>
        private void SynchronizeClocks()
        {
            TimeStampFrequency = GetUIntAttribute("TimeStampFrequency");

            // Higher priority lowers the chance that the thread is preempted between the two clock
            // samples, which would widen the window.
            Thread.CurrentThread.Priority = ThreadPriority.Highest;

            //  This is a work around, since there is a bug in the GV1900C where the first few times you try to reset it,
            //  it hangs.  Doing it here prevents this hang.
            Pv.CommandRun(Handle, "TimeStampReset");
            // The return codes of these three warm-up resets are ignored. Only the timed reset
            // below is checked.
            Pv.CommandRun(Handle, "TimeStampReset");
            Pv.CommandRun(Handle, "TimeStampReset");

            // We want to syncronize system clock with the camera clock,
            // so we call timestampreset and measure how long it takes to return

            TimeSpan before = _systemClock.GetTimeSpan();

            var result = Pv.CommandRun(Handle,"TimeStampReset");

            if (result != tErr.eErrSuccess)
            {
                throw new VideoExceptionProsilicaGigE(result, string.Format("ProsilicaGigECamera.RunCommand: {0} failed", "TimeStampReset"));
            }

            TimeSpan after = _systemClock.GetTimeSpan();

            // We want to set the time to exactly halfway during the TimeStampReset call
            Thread.CurrentThread.Priority = ThreadPriority.Normal;
            // The midpoint halves the uncertainty. For example, samples at 10.000 s and 10.004 s
            // give 10.002 s, which is at most 2 ms off either side.
            SystemTimeCameraClockStart = TimeSpan.FromTicks((long)((before + after).Ticks * 0.5));
        }

        /// <summary>
        /// Rounds the configured rate up, so 29.97 gives 30. Throws a plain Exception when the
        /// camera is closed.
        /// </summary>
        public int GetCurrentSettingsMaxFps()
        {
            if (!IsOpen)
                throw new Exception("camera not open");

            double frameRate = FrameRate.Value;
            return (int)Math.Ceiling(frameRate);
        }
        
        private void EstimateCameraLatency(IPrecisionClock clock)
        {
            var ticksFrequency = (decimal)GetUIntAttribute("TimeStampFrequency");
            var sw = new Stopwatch();
            sw.Start();
            var waits = 200;
            var t1 = new long[waits];
            var t2 = new long[waits];
            
            GetCameraTime();
            GetCameraTime();
            GetCameraTime();
            for (int i = 0; i < waits; i++)
            {
                sw.Restart();
                var preCall = sw.ElapsedTicks;
                RunCommand("TimeStampReset");
                var postCall = sw.ElapsedTicks;

                t1[i] = preCall;
                t2[i] = postCall;
            }

            var totalCommandTicks = t1.Zip(t2, (tt1, tt2) => tt2 - tt1).ToList();
            
            sw.Stop();
        }

        /// <summary>
        /// Reads the 64-bit camera timestamp as two 32-bit halves in two separate calls. For
        /// example, hi = 1 and lo = 5 give 4294967301.
        /// </summary>
        private long GetCameraTime()
        {
            uint lo=0;
            uint hi=0;
            var result = Pv.AttrUint32Get(Handle, "TimeStampValueLo", ref lo);
            if (result != tErr.eErrSuccess)
            {
                throw new VideoExceptionProsilicaGigE(result, string.Format("ProsilicaGigECamera.GetCameraTime failed"));
            }

            result = Pv.AttrUint32Get(Handle, "TimeStampValueHi",ref hi);
            if (result != tErr.eErrSuccess)
            {
                throw new VideoExceptionProsilicaGigE(result, string.Format("ProsilicaGigECamera.GetCameraTime failed"));
            }

            return ((long)hi << 32) + lo;
        }
       /// <summary>
       /// Logs before taking the lock, so a command that fails still appears in the log. Any result
       /// other than success throws, naming the command.
       /// </summary>
       public void RunCommand(string command)
        {
            if (LogProperties)
            {
                _logger.InfoFormat("ProsilicaGigECamera.RunCommand: {0}", command);
            }

            lock (this)
            {
                var result = Pv.CommandRun(Handle,command);
                if (result != tErr.eErrSuccess)
                {
                    throw new VideoExceptionProsilicaGigE(result, string.Format("ProsilicaGigECamera.RunCommand: {0} failed", command));
                }
            }
        }

        /// <summary>
        /// Does nothing when the camera is already closed. If CameraClose fails it throws, and
        /// IsOpen stays true.
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                if (IsOpen)
                {
                    var result = Pv.CameraClose(Handle);
                    if (result != tErr.eErrSuccess)
                    {
                        throw new VideoExceptionProsilicaGigE(result, string.Format("ProsilicaGigECamera.Close: failed to close camera {0}", this));
                    }
                    IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Logs only after the value has been set successfully.
        /// </summary>
        private void SetStringAttribute(string key, string value)
        {
            lock (this)
            {
                var result = Pv.AttrStringSet(Handle, key, value);
                if (result != tErr.eErrSuccess)
                {
                    throw new VideoExceptionProsilicaGigE(result, string.Format("ProsilicaGigECamera.SetStringAttribute: could not set {0} to {1}", key, value));
                }
            }
            if (LogProperties)
            {
                _logger.InfoFormat("ProsilicaGigECamera.SetStringAttribute: {0} - {1}", key, value);
            }
        }
        

        /// <summary>
        /// For each string, adds every member of T whose name contains the trimmed string, ignoring
        /// case; for example "Mono8" matches a member named eFmtMono8. One string can add several
        /// members, and a blank string is contained in every name, so it adds them all.
        /// </summary>
        public List<T> MatchWithEnum<T>(IEnumerable<string> enumStrList)
            where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }
            var list = new List<T>();
            var enumList = Enum.GetValues(typeof(T));
            foreach (string str in enumStrList)
            {
                foreach (T t in enumList)
                {
                    if (t.ToString().ToLower().Equals(str.Trim().ToLower()) || t.ToString().ToLower().Contains(str.Trim().ToLower()))
                    {
                        list.Add(t);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// The buffer starts at 1024 characters and doubles while the driver reports a length at
        /// least equal to its capacity. For example, a 1500-character list fails to fit at 1024,
        /// fits at 2048, and the loop stops. The result is split on commas and the entries are not
        /// trimmed.
        /// </summary>
        public ReadOnlyCollection<string> GetEnumAttributeRange(string key)
        {
            StringBuilder str = new StringBuilder(1024);
            tErr error;
            uint Length;
            lock (this)
            {
                error = tErr.eErrBadParameter;
                for (Length = 1025;
                     Length >= str.Capacity / 2;
                     str = new StringBuilder(str.Capacity*2))
                {
                    error = Pv.AttrRangeEnum(Handle, key, str, (uint) str.Capacity, ref Length);
                    if (Length < (uint)str.Capacity)
                        break;
                }
                if (error != tErr.eErrSuccess)
                {
                    throw new VideoExceptionProsilicaGigE(error, string.Format("ProsilicaGigECamera.GetEnumAttributeRange: could not get {0}", key));
                }
            }

            var list = str.ToString().Split(new[] { ',' }).ToList();
            if (LogProperties)
            {
                _logger.InfoFormat("ProsilicaGigECamera.GetEnumAttributeRange: {0} - {1}", key, list);
            }

            return list.AsReadOnly();
        }

        /// <summary>
        /// Reads the current value of an enum attribute as text. The starting length of 1025
        /// exceeds the capacity of 1024, so the driver is always called at least once.
        /// </summary>
        public string GetEnumAttribute(string key)
        {
            StringBuilder str = new StringBuilder(1024);
            tErr error;
            uint Length;
            lock (this)
            {
                error = tErr.eErrBadParameter;
                for (Length = 1025;
                     Length > str.Capacity;
                     str = new StringBuilder(str.Capacity*2))
                {
                    error = Pv.AttrEnumGet(Handle, key, str, (uint) str.Capacity, ref Length);
                    if (Length < (uint)str.Capacity)
                        break;
                }
                if (error != tErr.eErrSuccess)
                {
                    throw new VideoExceptionProsilicaGigE(error, string.Format("ProsilicaGigECamera.GetEnumAttribute: could not get {0}", key));
                }
            }
            if (LogProperties)
            {
                _logger.InfoFormat("ProsilicaGigECamera.GetEnumAttribute: {0} - {1}", key, str);
            }

            return str.ToString();
        }

        /// <summary>
        /// Reads the enum attribute, then returns the first member of T, in Enum.GetValues order,
        /// whose name contains the first non-blank comma-separated entry, ignoring case. Returns
        /// null when nothing matches.
        /// </summary>
        public T? GetEnumAttribute<T>(string key) where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }
            var str = new StringBuilder(1024);
            uint length;
            tErr error;
            lock (this)
            {
                error = tErr.eErrBadParameter;
                for (length = 1025; length > str.Capacity; str = new StringBuilder(str.Capacity * 2))
                {
                    error = Pv.AttrEnumGet(Handle, key, str, (uint)str.Capacity, ref length);
                    if (length < (uint)str.Capacity)
                        break;
                }
                if (error != tErr.eErrSuccess)
                {
                    throw new VideoExceptionProsilicaGigE(error, string.Format("ProsilicaGigECamera.GetEnumAttribute: could not get {0}", key));
                }
                var varList = str.ToString().Split(new[] { ',' });
                var enumList = Enum.GetValues(typeof(T));

                foreach (string var in varList)
                {
                    if (var.Trim().Length == 0)
                        continue;
                    foreach (T t in enumList)
                    {
                        if (t.ToString().ToLower().Equals(var.Trim().ToLower()) 
                            || t.ToString().ToLower().Contains(var.Trim().ToLower()))
                        {
                            return t;
                        }
                    }
                }
            }
            return null;
        }

        public static T ParseEnum<T>(string value, T defaultValue) where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }
             if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            return defaultValue;
        }


        /// <summary>
        /// Logs the attempt before writing, so a failed write still shows up in the log.
        /// </summary>
        public void SetEnumAttribute(string key, string value)
        {
            if (LogProperties)
            {
                _logger.InfoFormat("ProsilicaGigECamera.SetEnumAttribute: {0} - {1}", key, value);
            }
            lock (this)
            {
                var result = Pv.AttrEnumSet(Handle,key, value);
                if (result != tErr.eErrSuccess)
                {
                    throw new VideoExceptionProsilicaGigE(result, string.Format("ProsilicaGigECamera.SetEnumAttribute: could not set {0} to {1}", key, value));
                }
            }
        }

        /// <summary>
        /// Writes a 32-bit unsigned attribute and throws with the key and value if the driver
        /// refuses it.
        /// </summary>
        public void SetUIntAttribute(string key, uint value)
        {
            if (LogProperties)
            {
                _logger.InfoFormat("ProsilicaGigECamera.SetEnumAttribute: {0} - {1}", key, value);
            }
            lock (this)
            {
                var result = Pv.AttrUint32Set(Handle,key, value);
                if (result != tErr.eErrSuccess)
                {
                    throw new VideoExceptionProsilicaGigE(result, string.Format("ProsilicaGigECamera.SetUIntAttribute: could not set {0} to {1}", key, value));
                }
            }
        }


        /// <summary>
        /// Writes a float attribute and throws with the key and value if the driver refuses it.
        /// </summary>
        public void SetFloatAttribute(string key, float value)
        {
            if (LogProperties)
            {
                _logger.InfoFormat("ProsilicaGigECamera.SetEnumAttribute: {0} - {1}", key, value);
            }

            lock (this)
            {
                var result = Pv.AttrFloat32Set(Handle, key, value);
                if (result != tErr.eErrSuccess)
                {
                    throw new VideoExceptionProsilicaGigE(result, string.Format("ProsilicaGigECamera.SetFloatAttribute: could not set {0} to {1}", key, value));
                }
            }
        }

        /// <summary>
        /// Reads under the lock and logs after the lock is released. The value is returned only if
        /// the driver reported success.
        /// </summary>
        public float GetFloatAttribute(string key)
        {
            float value = 0.0f;
            lock (this)
            {
                var result = Pv.AttrFloat32Get(Handle, key, ref value);
                if (result != tErr.eErrSuccess)
                {
                    throw new VideoExceptionProsilicaGigE(result, string.Format("ProsilicaGigECamera.GetFloatAttribute: could not get value of {0}", key));
                }
            }
            if (LogProperties)
            {
                _logger.InfoFormat("ProsilicaGigECamera.GetFloatAttribute: {0} - {1}", key, value);
            }
            return value;
        }

        /// <summary>
        /// Returns the camera's allowed min and max for a float attribute. It has no increment,
        /// unlike the setting objects' ranges.
        /// </summary>
        public MinMaxValue<float> GetFloatAttributeRange(string key)
        {
            float min, max;
            lock (this)
            {
                min = 0.0f;
                max = 0.0f;
                var result = Pv.AttrRangeFloat32(Handle, key, ref min, ref max);
                if (result != tErr.eErrSuccess)
                {
                    throw new VideoExceptionProsilicaGigE(result, string.Format("ProsilicaGigECamera.GetFloatAttributeRange: could not get value of {0}", key));
                }
                if (LogProperties)
                {
                    _logger.InfoFormat("ProsilicaGigECamera.GetFloatAttributeRange: {0} - {1} - {2}", key, min, max);
                }
                return new MinMaxValue<float>(min, max);
            }
        }

        public uint GetUIntAttribute(string key)
        {
            uint value = 0U;
            lock (this)
            {
                var result = Pv.AttrUint32Get(Handle,key, ref value);
                if (result != tErr.eErrSuccess)
                {
                    throw new VideoExceptionProsilicaGigE(result, string.Format("ProsilicaGigECamera.GetUIntAttribute: could not get value of {0}", key));
                }
            }
            if (LogProperties)
            {
                _logger.InfoFormat("ProsilicaGigECamera.GetUIntAttribute: {0} - {1}", key, value);
            }
            return value;
        }

        /// <summary>
        /// Used by LoadSettings to bound StreamBytesPerSecond. The range comes straight from the
        /// camera and takes no account of setting overrides.
        /// </summary>
        public MinMaxValue<uint> GetUIntAttributeRange(string key)
        {
            uint min, max;
            lock (this)
            {
                min = 0U;
                max = 0U;
                var result = Pv.AttrRangeUint32(Handle,key, ref min, ref max);
                if (result != tErr.eErrSuccess)
                {
                    throw new VideoExceptionProsilicaGigE(result, string.Format("ProsilicaGigECamera.GetUIntAttributeRange: could not get value of {0}", key));
                }
                if (LogProperties)
                {
                    _logger.InfoFormat("ProsilicaGigECamera.GetUIntAttributeRange: {0} - {1} - {2}", key, min, max);
                }
                return new MinMaxValue<uint>(min, max);
            }
        }

        /// <summary>
        /// Reads a boolean attribute and throws with the key on any driver error.
        /// </summary>
        private bool GetBoolAttribute(string key)
        {
            bool value = false;
            lock (this)
            {
                var result = Pv.AttrBooleanGet(Handle, key, ref value);
                if (result != tErr.eErrSuccess)
                {
                    throw new VideoExceptionProsilicaGigE(result, string.Format("ProsilicaGigECamera.GetBoolAttribute: could not get value of {0}", key));
                }
                if (LogProperties)
                {
                    _logger.InfoFormat("ProsilicaGigECamera.GetBoolAttribute: {0} - {1}", key, value);
                }

                return value;
            }
        }

        /// <summary>
        /// Joins the two 32-bit timestamp halves and divides by TimeStampFrequency. For example,
        /// 2,500,000 ticks at 1,000,000 Hz is 2.5 s after SystemTimeCameraClockStart.
        /// </summary>
        public TimeSpan GetSystemTimeForFrame(tFrame frame)
        {
            long ticksTicks = ((long)frame.TimestampHi << 32) + frame.TimestampLo;
            
            // Convert into seconds
            double ticksTimespanSeconds = ((double)ticksTicks) / TimeStampFrequency;
            return SystemTimeCameraClockStart + TimeSpan.FromSeconds(ticksTimespanSeconds);
        }

        /// <summary>
        /// Re-syncs the clocks before every start, so timestamps counted after this reset map onto
        /// the fresh SystemTimeCameraClockStart.
        /// </summary>
        public void CaptureStart()
        {
            lock (this)
            {
                // Synchronize clocks immediately before aquisiton, 
                // we should not expect things to stay synchronous, we would need to
                // determine this at a lower level to get much tighter bounds on uncertainty
                SynchronizeClocks();
                
                var result = Pv.CaptureStart(Handle);
                ProsilicaGigEError.ThrowExceptionForError(result, "CaptureStart failed for camera " + this);
            }
        }

        public void CaptureEnd()
        {
            lock (this)
            {
                var result = Pv.CaptureEnd(Handle);
                ProsilicaGigEError.ThrowExceptionForError(result, "CaptureEnd failed for camera " + this);
            }
        }


        /// <summary>
        /// RunCommand takes the same lock again, which is fine because the lock is reentrant on the
        /// same thread.
        /// </summary>
        public void StartAquisition()
        {
            lock (this)
            {
                RunCommand("AcquisitionStart");
            }
        }

        public void StopAquisition()
        {
            lock (this)
            {
                RunCommand("AcquisitionStop");
            }
        }

        /// <summary>
        /// Replaces any handler already stored under the same key.
        /// </summary>
        public void AddSettingsHandler(ProsilicaModeValueSetting setting, ProsilicaGigESettingEnumValue settingHandler)
        {
            _settingsDictModes[setting] = settingHandler;
        }


        public void AddSettingsHandler(ProsilicaFloatValueSetting setting, ProsilicaGigESettingFloatValue settingHandler)
        {
            _settingsDictFloat[setting] = settingHandler;
        }

        public void AddSettingsHandler(ProsilicaUIntValueSetting setting, ProsilicaGigESettingUIntValue settingHandler)
        {
            _settingsDictUint[setting] = settingHandler;
        }

        /// <summary>
        /// Unlike most driver calls here, this one runs without the instance lock.
        /// </summary>
        public void ClearQueue()
        {
            var result = Pv.CaptureQueueClear(Handle);
            ProsilicaGigEError.ThrowExceptionForError(result, "CaptureQueueClear failed");
        }

        /// <summary>
        /// Pins a boxed tFrame that describes the sample's buffer and queues it with the callback.
        /// The returned GCHandle belongs to the caller, which must keep it alive while the driver
        /// fills the frame and must free it afterwards.
        /// </summary>
        public GCHandle EnqueueFrame(MediaSample buffer, tFrameCallback frameCallback)
        {
            tFrame frame = new tFrame();
            // Stores the camera handle in the frame's first context slot, where code that reads
            // the frame can find which camera it came from.
            frame.Context.Field0 = new IntPtr((long)Handle);
            frame.ImageBuffer = buffer.BufferPtr;
            frame.ImageBufferSize = buffer.BufferSize;

            GCHandle handle = GCHandle.Alloc(frame, GCHandleType.Pinned);
            IntPtr intPtr = handle.AddrOfPinnedObject();

            var result = Pv.CaptureQueueFrame(Handle, intPtr, frameCallback);
            ProsilicaGigEError.ThrowExceptionForError(result, "CaptureQueueFrame failed");
            return handle;
        }
    }
}
