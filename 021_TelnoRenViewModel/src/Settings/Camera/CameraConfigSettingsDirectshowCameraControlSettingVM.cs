/*
 * Shows one DirectShow camera control as a numeric value plus an "Auto" checkbox, and refreshes
 * both from a configurator. UpdateAsync reads the integer value and its range, then the mode value
 * and the list of allowed modes. From these it sets the numeric limits, the checkbox state and
 * which of the two controls are enabled. The shared Updating flags on both entries keep
 * overlapping refreshes from running at the same time.
 */
using System;
using System.Threading.Tasks;
using MelraLin.Utils.Extensions;
using MelraLin.Video.DirectShow.Graph;
using MelraLin.WPF.VM;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

#nullable enable

namespace TelnoRen.ViewModel.Settings.Camera
{
    public sealed class CameraConfigSettingsDirectShowCameraControlSettingVM :
        ViewModelBase,
        ICameraConfigSettingsDirectshowCameraControlSettingVM
    {
        /// <summary>
        /// The mode setting drives the Auto checkbox and the int setting drives the numeric entry;
        /// both are queried again on every update.
        /// </summary>
        private readonly DirectshowSettingMode _settingModeType;
        private readonly DirectshowSettingInt _settingValueType;

        private bool _enabled;

        public CameraConfigSettingsDirectShowCameraControlSettingVM(
            CameraConfigSettingsDirectshowCameraControlVM parent,
            string name,
            DirectshowSettingMode settingModeType,
            DirectshowSettingInt settingValueType)
        {
            Name = name;
            _settingModeType = settingModeType;
            _settingValueType = settingValueType;

            Value = new SettingsEntryLongVM<DirectshowSettingInt>(parent, settingValueType);
            Auto = new SettingsEntryBoolVM<DirectshowSettingMode>(parent, settingModeType);
        }

        public string Name { get; }

        public SettingsEntryLongVM Value { get; }

        public bool Enabled
        {
            get => _enabled;
            set => SetValue(ref _enabled, value);
        }

        public SettingsEntryBoolVM Auto { get; }

        /// <summary>
        /// The cast holds because the constructor always builds Value as the generic
        /// DirectshowSettingInt entry.
        /// </summary>
        public Task UpdateAsync(IDirectshowConfigurator? configurator)
        {
            return UpdateSettingAsync((SettingsEntryLongVM<DirectshowSettingInt>)Value, configurator);
        }

        private async Task UpdateSettingAsync(SettingsEntryLongVM<DirectshowSettingInt> vmX, IDirectshowConfigurator? configurator)
        {
            // If either entry is already mid-update, this call returns at once instead of waiting
            // or queueing.
            if (Value.Updating || Auto.Updating)
                return;

            Value.Updating = true;
            Auto.Updating = true;

            try
            {
                var val = await configurator!.GetIntSettingValueAsync(_settingValueType);

                var range = await configurator.GetIntSettingRangeAsync(_settingValueType);

                // With a range such as Min 0, Max 255, Inc 1, a reported value of 300 is shown as
                // 255. Without a range, the raw value is stored and the limits stay as they were.
                if (range != null)
                {
                    Value.Increment = range.Inc;
                    Value.Min = range.Min;
                    Value.Max = range.Max;

                    vmX.Value = ((int)val).Clamp(range.Min, range.Max);
                }
                else // no range
                {
                    Value.Value = (long)val;
                }

                var modeValue = await configurator.GetModeSettingValueAsync(_settingModeType);
                var modeRange = await configurator.GetModeSettingRangeAsync(_settingModeType);

                Auto.Value = modeValue == "Auto";
                // Auto can be toggled when "Auto" is offered, or when "Manual" is offered
                // alongside at least one other mode. A list holding only "Manual" disables it.
                Auto.Enabled = modeRange != null && (modeRange.Contains("Auto") || (modeRange.Contains("Manual") && modeRange.Count > 1));


                // The numeric entry is editable only while Auto is off, so it must be computed
                // after Auto.Value above.
                Value.Enabled = modeRange != null && (modeRange.Contains("Auto") || modeRange.Contains("Manual"))  && !Auto.Value;


                Enabled = Value.Enabled || Auto.Enabled;
            }
            catch (Exception)
            {
            }
            finally
            {
                // Running in finally clears the flags even when a configurator call throws, so
                // later updates are not blocked.
                Value.Updating = false;
                Auto.Updating = false;
            }
        }
    }
}
