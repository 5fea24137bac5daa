/*
 * Contract for a camera configuration view model with auto white balance offsets, a brightness
 * reference, exposure, frame rate, master gain, pixel clock, sharpness and per-channel colour
 * gains. It also inherits ICameraRoiSettingsVM and is disposable.
 */
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ICameraSettingsEntryUEyeConfigVM : IDisposable, ICameraRoiSettingsVM
    {
        SettingsEntryMinMaxValueVM<int> AutoWhiteBalanceBlueOffset { get; }
        SettingsEntryMinMaxValueVM<int> AutoWhiteBalanceRedOffset { get; }
        SettingsEntryMinMaxValueVM<int> BrightnessAutoReference { get; }
        SettingsEntryMinMaxValueVM<double> ExposureAutoMax { get; }
        SettingsEntryListValueVM<string> ExposureMode { get; }
        SettingsEntryMinMaxValueVM<double> ExposureValue { get; }
        /// <summary>
        /// A command that searches for the highest usable pixel clock; its result would be
        /// reflected through the PixelClock entry.
        /// </summary>
        ICommand FindMaximumPixelClockCommand { get; }
        SettingsEntryListValueVM<string> FrameRateMode { get; }
        SettingsEntryMinMaxValueVM<double> FrameRateValue { get; }
        SettingsEntryListValueVM<string> MasterGainMode { get; }
        SettingsEntryMinMaxValueVM<int> MasterGainValue { get; }
        SettingsEntryMinMaxValueVM<int> PixelClock { get; }
        SettingsEntryMinMaxValueVM<int> Sharpness { get; }
        /// <summary>
        /// Blue, green and red gains are three separate int entries, each with its own bounds.
        /// </summary>
        SettingsEntryMinMaxValueVM<int> WhiteBalanceColorGainBlueValue { get; }
        SettingsEntryMinMaxValueVM<int> WhiteBalanceColorGainGreenValue { get; }
        SettingsEntryMinMaxValueVM<int> WhiteBalanceColorGainRedValue { get; }
        SettingsEntryListValueVM<string> WhiteBalanceMode { get; }
    }
}
