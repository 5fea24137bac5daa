/*
 * Collects one camera family's device settings for binding. Exposure and frame rate pair a mode
 * with a double value, and master gain pairs a mode with an integer. White balance has a mode,
 * red, green and blue gains, and red and blue auto offsets. Pixel clock, sharpness and a
 * brightness reference are integers. It includes the inherited ICameraRoiSettingsVM members and is
 * disposable.
 */
using System;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.Settings.Screen;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera
{
    public interface ICameraSettingsEntryUEyeConfigVM : IDisposable, ICameraRoiSettingsVM
    {
        SettingsEntryIntVM AutoWhiteBalanceBlueOffset { get; }

        SettingsEntryIntVM AutoWhiteBalanceRedOffset { get; }

        SettingsEntryIntVM BrightnessAutoReference { get; }

        SettingsEntryDoubleVM ExposureAutoMax { get; }

        SettingsEntryEnumerationVM ExposureMode { get; }

        SettingsEntryDoubleVM ExposureValue { get; }

        /// <summary>
        /// FindMaximumPixelClockCommand is the only command this interface adds; every setting is a
        /// get-only entry object.
        /// </summary>
        ICommand FindMaximumPixelClockCommand { get; }

        SettingsEntryEnumerationVM FrameRateMode { get; }

        SettingsEntryDoubleVM FrameRateValue { get; }

        SettingsEntryEnumerationVM MasterGainMode { get; }

        SettingsEntryIntVM MasterGainValue { get; }

        SettingsEntryIntVM PixelClock { get; }

        SettingsEntryIntVM Sharpness { get; }

        SettingsEntryIntVM WhiteBalanceColorGainBlueValue { get; }

        SettingsEntryIntVM WhiteBalanceColorGainGreenValue { get; }

        SettingsEntryIntVM WhiteBalanceColorGainRedValue { get; }

        SettingsEntryEnumerationVM WhiteBalanceMode { get; }
    }
}
