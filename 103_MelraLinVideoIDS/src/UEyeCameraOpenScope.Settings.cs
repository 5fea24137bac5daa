using System;
using MelraLin.Video.IDS.Error;
using MelraLin.Video.IDS.Interop;
using static MelraLin.Video.IDS.Interop.uEye;
using Log = MotionCatalyst.Logging.Log;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace MelraLin.Video.IDS
{
    public sealed partial class UEyeCameraOpenScope
    {
        /// <summary>
        /// Applies the stored settings of the video source to the opened camera: the region (when
        /// the camera supports an arbitrary AOI; an unset width or height means the full sensor),
        /// the color mode (the stored custom one, else 8-bit Bayer for a Bayer sensor and Mono8 for
        /// the others), gamma off, the pixel clock (default 90% of its maximum), then the auto modes
        /// before the values they govern. A null stored value takes the default given here, or
        /// leaves the camera's value when there is none.
        /// </summary>
        private void LoadSettings(CameraHandle handle)
        {
            var settings = _videoSource.SettingsUEye;

            if (IsAOISupported())
            {
                var rect = new IS_RECT
                {
                    s32X = (int)settings.RegionX,
                    s32Y = (int)settings.RegionY,
                    s32Width = settings.RegionWidth > 0 ? (int)settings.RegionWidth : (int)_sensorInfo.nMaxWidth,
                    s32Height = settings.RegionHeight > 0 ? (int)settings.RegionHeight : (int)_sensorInfo.nMaxHeight
                };
                var ret = SetAoiSize(ref rect);
                UEyeError.ThrowExceptionForError(_api, handle, VideoErrorEnum.InvalidOperation_DeviceNotOpen, nameof(_api.is_AOI), ret);
            }

            if (settings.UseCustomColorMode)
                ColorMode = settings.CustomColorMode;
            else
                ColorMode = _sensorInfo.nColorMode == IS_COLORMODE_BAYER ? IS_CM_BAYER_RG8 : IS_CM_MONO8;

            ApplyGammaDefaults();

            UpdateSetting(UEyeIntValueSetting.PixelClockValue, settings.PixelClock,
                () => (int)Math.Floor(GetIntSettingRange(UEyeIntValueSetting.PixelClockValue).Max * 0.9));

            UpdateSetting(UEyeModeValueSetting.ExposureMode, settings.ExposureMode, () => "Auto");
            UpdateSetting(UEyeModeValueSetting.FrameRateMode, settings.FrameRateMode, () => "Manual");
            UpdateSetting(UEyeModeValueSetting.MasterGainMode, settings.MasterGainMode, () => "Auto");
            UpdateSetting(UEyeModeValueSetting.WhiteBalanceMode, settings.WhiteBalanceMode, () => "Auto");

            UpdateSetting(UEyeDoubleSettingValue.FrameRateValue, settings.FrameRate,
                () => GetDoubleSettingRange(UEyeDoubleSettingValue.FrameRateValue).Max);
            UpdateSetting(UEyeDoubleSettingValue.ExposureValue, settings.ExposureValue);
            UpdateSetting(UEyeDoubleSettingValue.ExposureAutoMax, settings.ExposureAutoMax, () => 2);

            UpdateSetting(UEyeIntValueSetting.MasterGainValue, settings.MasterGainValue);
            UpdateSetting(UEyeIntValueSetting.BrightnessAutoReference, settings.BrightnessAutoReference);
            UpdateSetting(UEyeIntValueSetting.AutoWhiteBalanceRedOffset, settings.AutoWhiteBalanceRedOffset);
            UpdateSetting(UEyeIntValueSetting.AutoWhiteBalanceBlueOffset, settings.AutoWhiteBalanceBlueOffset);
            UpdateSetting(UEyeIntValueSetting.WhiteBalanceColorGainRedValue, settings.WhiteBalanceColorGainRedValue);
            UpdateSetting(UEyeIntValueSetting.WhiteBalanceColorGainGreenValue, settings.WhiteBalanceColorGainGreenValue);
            UpdateSetting(UEyeIntValueSetting.WhiteBalanceColorGainBlueValue, settings.WhiteBalanceColorGainBlueValue);
            if (IsEdgeEnhancementSupported)
                UpdateSetting(UEyeIntValueSetting.EdgeEnhancement, settings.EdgeEnhancement, () => 4);

            Log.Video.Info($"Applied settings to uEye camera {_videoSource.Identifier}");
        }
    }
}
