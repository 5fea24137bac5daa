/*
 * Fills the uEye camera configuration panel with sample settings entries. The constructor assigns
 * the pixel clock, frame rate, exposure, sharpness and master gain mode entries with example
 * values and ranges. The white balance entries, ExposureAutoMax and MasterGainValue are not
 * assigned and stay null. Update, SetAutoUpdate and FindMaximumPixelClockCommand do nothing or
 * return null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class CameraSettingsEntryUEyeDesignVM : ICameraSettingsEntryUEyeConfigVM
    {
        public CameraSettingsEntryUEyeDesignVM()
        {
            // The value 50 lies inside the range 25 to 100. This is the only entry given an
            // explicit Enabled = true.
            PixelClock = new SettingsEntryMinMaxValueVM<int>(){Value = 50, Max = 100, Min = 25, Enabled = true};
            // Each mode list holds "Auto" and "Manual", and the selected Value "Auto" is one of
            // those entries. The exposure and master gain modes below follow the same pattern.
            FrameRateMode = new SettingsEntryListValueVM<string>(){AvailableValues = new ReadOnlyCollection<string>(new List<string>(){"Auto", "Manual"}), Value = "Auto"};
            // Min is written as 00, which is simply 0, so the range is 0 to 100 with a value of
            // 40.
            FrameRateValue = new SettingsEntryMinMaxValueVM<double>(){Value = 40, Max = 100, Min = 00};
            ExposureMode = new SettingsEntryListValueVM<string>() { AvailableValues = new ReadOnlyCollection<string>(new List<string>() { "Auto", "Manual" }), Value = "Auto" };
            // The exposure range is much wider than the others, 25 to 10000, with a value of 100.
            ExposureValue = new SettingsEntryMinMaxValueVM<double>() {Value = 100, Max = 10000, Min = 25};
            Sharpness = new SettingsEntryMinMaxValueVM<int>() {Value = 50, Max = 100, Min = 0};
            MasterGainMode = new SettingsEntryListValueVM<string>() { AvailableValues = new ReadOnlyCollection<string>(new List<string>() { "Auto", "Manual" }), Value = "Auto" };
        }

        /// <summary>
        /// Sharpness has a public setter, while every other entry has a private setter.
        /// </summary>
        public SettingsEntryMinMaxValueVM<int> Sharpness { get; set; }

        public void Update(bool update = false)
        {

        }

        public void SetAutoUpdate(bool autoUpdate, System.Action updateCallback)
        {

        }

        public SettingsEntryMinMaxValueVM<int> PixelClock { get; private set; }
        public SettingsEntryListValueVM<string> ExposureMode { get; private set; }

        public SettingsEntryMinMaxValueVM<double> ExposureAutoMax { get; private set; }

        public SettingsEntryMinMaxValueVM<double> ExposureValue { get; private set; }
        public SettingsEntryListValueVM<string> FrameRateMode { get; private set; }
        public SettingsEntryMinMaxValueVM<double> FrameRateValue { get; private set; }

        public SettingsEntryListValueVM<string> WhiteBalanceMode { get; private set; }
        public SettingsEntryMinMaxValueVM<int> AutoWhiteBalanceRedOffset { get; private set; }
        public SettingsEntryMinMaxValueVM<int> AutoWhiteBalanceBlueOffset { get; private set; }
        public SettingsEntryMinMaxValueVM<int> WhiteBalanceColorGainRedValue { get; private set; }
        public SettingsEntryMinMaxValueVM<int> WhiteBalanceColorGainGreenValue { get; private set; }
        public SettingsEntryMinMaxValueVM<int> WhiteBalanceColorGainBlueValue { get; private set; }

        public SettingsEntryListValueVM<string> MasterGainMode { get; private set; }
        public SettingsEntryMinMaxValueVM<int> MasterGainValue { get; private set; }

        /// <summary>
        /// Always returns null.
        /// </summary>
        public ICommand FindMaximumPixelClockCommand
        {
            get { return null; }
        }
    }
}
