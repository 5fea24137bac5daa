/*
 * Implements ICameraSettingsEntryUEyeConfigVM and ICameraRoiSettingsVM on one object. The
 * constructor fills seven entries with fixed values and ranges. Every other entry property keeps
 * null because its setter is private and unused. Update, SetAutoUpdate and Dispose have empty
 * bodies, so calls on this object change nothing and no callback runs. Views bound to it therefore
 * see pixel clock, frame rate, exposure, sharpness and gain-mode values, while the white balance,
 * region, master gain value and auto-limit entries are null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design
{
    public sealed class CameraSettingsEntryUEyeDesignVM : ICameraSettingsEntryUEyeConfigVM, ICameraRoiSettingsVM
    {
        public CameraSettingsEntryUEyeDesignVM()
        {
            // The value 50 sits inside the range 25 to 100. PixelClock is the only entry here
            // given Enabled = true; the others keep whatever their class defaults to.
            PixelClock = new SettingsEntryIntVM() { Value = 50, Max = 100, Min = 25, Enabled = true };
            // Each of the three mode entries gets its own Auto/Manual list, wrapped with
            // AsReadOnly so the choices cannot be changed through AvailableValues. Each one starts
            // on Auto.
            FrameRateMode = new SettingsEntryEnumerationVM() { AvailableValues = new List<string> { "Auto", "Manual" }.AsReadOnly(), Value = "Auto" };
            // Frame rate is 40 within 0 to 100. The exposure entry below uses 100 within 25 to
            // 10000. Both are double entries.
            FrameRateValue = new SettingsEntryDoubleVM() { Value = 40, Max = 100, Min = 0 };
            ExposureMode = new SettingsEntryEnumerationVM() { AvailableValues = new List<string> { "Auto", "Manual" }.AsReadOnly(), Value = "Auto" };
            ExposureValue = new SettingsEntryDoubleVM() { Value = 100, Max = 10000, Min = 25 };
            Sharpness = new SettingsEntryIntVM() { Value = 50, Max = 100, Min = 0 };
            MasterGainMode = new SettingsEntryEnumerationVM() { AvailableValues = new List<string> { "Auto", "Manual" }.AsReadOnly(), Value = "Auto" };

        }

        /// <summary>
        /// Getter-only, so only the constructor can set it; it holds 50 within 0 to 100.
        /// </summary>
        public SettingsEntryIntVM Sharpness
        {
            get;
        }

        /// <summary>
        /// Does nothing whatever the value of update, so repeated calls have no effect.
        /// </summary>
        public void Update(bool update = false)
        {
            // no op
        }

        /// <summary>
        /// Drops updateCallback without storing it, so this object does not invoke it and
        /// autoUpdate has no effect.
        /// </summary>
        public void SetAutoUpdate(bool autoUpdate, Action updateCallback) { }

        public SettingsEntryIntVM PixelClock
        {
            get;
        }
        public SettingsEntryEnumerationVM ExposureMode
        {
            get;
        }
        public SettingsEntryDoubleVM ExposureAutoMax
        {
            get;
            private set;
        }
        public SettingsEntryIntVM BrightnessAutoReference
        {
            get;
            private set;
        }
        public SettingsEntryDoubleVM ExposureValue
        {
            get;
        }
        public SettingsEntryEnumerationVM FrameRateMode
        {
            get;
        }
        public SettingsEntryDoubleVM FrameRateValue
        {
            get;
        }
        public SettingsEntryEnumerationVM WhiteBalanceMode
        {
            get;
            private set;
        }
        public SettingsEntryIntVM AutoWhiteBalanceRedOffset
        {
            get;
            private set;
        }
        public SettingsEntryIntVM AutoWhiteBalanceBlueOffset
        {
            get;
            private set;
        }
        public SettingsEntryIntVM WhiteBalanceColorGainRedValue
        {
            get;
            private set;
        }
        public SettingsEntryIntVM WhiteBalanceColorGainGreenValue
        {
            get;
            private set;
        }
        public SettingsEntryIntVM WhiteBalanceColorGainBlueValue
        {
            get;
            private set;
        }
        public SettingsEntryEnumerationVM MasterGainMode
        {
            get;
        }
        public SettingsEntryIntVM MasterGainValue
        {
            get;
            private set;
        }
        /// <summary>
        /// Expression-bodied and returns null on each read, so there is no command to execute.
        /// </summary>
        public ICommand FindMaximumPixelClockCommand => null;
        public void Dispose()
        {
        }

        /// <summary>
        /// ApplyROICommand and the four Region entries are never assigned, so each of these reads
        /// null.
        /// </summary>
        public ICommand ApplyROICommand
        {
            get;
            private set;
        }
        public SettingsEntryUIntVM RegionHeightValue
        {
            get;
            private set;
        }
        public SettingsEntryUIntVM RegionWidthValue
        {
            get;
            private set;
        }
        public SettingsEntryUIntVM RegionXValue
        {
            get;
            private set;
        }
        public SettingsEntryUIntVM RegionYValue
        {
            get;
            private set;
        }
    }
}
