/*
 * A view model for one DirectShow camera-control property, such as exposure or zoom, that pairs an
 * integer value entry with an Auto/Manual entry. Both entries are built around the parent control
 * view model, which receives their changes. The parent calls UpdateAsync with a device
 * configurator, and UpdateSettingAsync then reads the value, its range, the current mode and the
 * allowed modes into these entries. Reads don't overlap: while the two Updating flags are raised,
 * another refresh returns without doing anything. The row's Enabled flag is true when either entry
 * can be used.
 */
using System;
using System.Threading.Tasks;
using MelraLin.Utils.Extensions;
using MelraLin.Video.DirectShow.Graph;
using MelraLin.WpfFramework.VM;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
    public class CameraConfigSettingsDirectShowCameraControlSettingVM : ViewModelBase,
        ICameraConfigSettingsDirectshowCameraControlSettingVM
    {
        private readonly DirectshowSettingMode _settingModeType;
        private readonly DirectshowSettingInt _settingValueType;
        private bool _enabled;

        /// <summary>
        /// The parent is passed to both entries together with the tags for this property, so the
        /// parent can tell which setting changed.
        /// </summary>
        public CameraConfigSettingsDirectShowCameraControlSettingVM(
            CameraConfigSettingsDirectshowCameraControlVM parent,
            string name, DirectshowSettingMode settingModeType, DirectshowSettingInt settingValueType)
        {
            Name = name;
            _settingModeType = settingModeType;
            _settingValueType = settingValueType;

            Value = new SettingsEntryMinMaxValueVM<int, DirectshowSettingInt>(parent, settingValueType);
            Auto = new SettingsEntryBoolValueVM<DirectshowSettingMode>(parent, settingModeType);
        }

        public string Name { get; }
        public SettingsEntryMinMaxValueVM<int> Value { get; }

        public bool Enabled
        {
            get => _enabled;
            set => SetValue(ref _enabled, value);
        }

        public SettingsEntryBoolValueVM Auto { get; }

        public Task UpdateAsync(IDirectshowConfigurator configurator)
        {
            return UpdateSettingAsync(Value, configurator);
        }

        /// <summary>
        /// vmX is always Value here, so vmX.Value and Value.Value point to the same entry.
        /// </summary>
        private async Task UpdateSettingAsync(SettingsEntryMinMaxValueVM<int> vmX,
            IDirectshowConfigurator configurator)
        {
            // If either flag is already raised, a refresh is in progress and this call ends
            // without reading anything.
            if (Value.Updating || Auto.Updating)
            {
                return;
            }

            // The flags stay raised through every await below, and the finally block lowers them
            // even when a read throws.
            Value.Updating = true;
            Auto.Updating = true;

            try
            {
                int valueX = await configurator.GetIntSettingValueAsync(_settingValueType);

                var valueRangeX = await configurator.GetIntSettingRangeAsync(_settingValueType);

                // With a range, the stored value is held inside it. For example, a device value of
                // 300 with a range of 0..255 is stored as 255. Without a range, the raw value is
                // stored, and Min, Max and Increment keep their earlier values.
                if (valueRangeX != null)
                {
                    Value.Increment = valueRangeX.Inc;
                    Value.Min = valueRangeX.Min;
                    Value.Max = valueRangeX.Max;
                    vmX.Value = valueX.Clamp(valueRangeX.Min, valueRangeX.Max);
                }
                else
                {
                    Value.Value = valueX;
                }

                string modeValueX = await configurator.GetModeSettingValueAsync(_settingModeType);
                var modeValueRangeX = await configurator.GetModeSettingRangeAsync(_settingModeType);

                // Auto is on only when the mode string is exactly "Auto". Any other string, or
                // null, turns it off.
                Auto.Value = modeValueX == "Auto";
                // The Auto checkbox can be used when the device lists "Auto", or lists "Manual"
                // together with another mode. A list holding only "Manual" leaves it disabled, and
                // so does a null list.
                Auto.Enabled = modeValueRangeX != null && (modeValueRangeX.Contains("Auto") ||
                                                           (modeValueRangeX.Contains("Manual") &&
                                                            modeValueRangeX.Count > 1));

                // The value can be edited only in manual mode. For example, with modes
                // {"Auto","Manual"} and the current mode "Auto", Value.Enabled is false and
                // Auto.Enabled is true.
                Value.Enabled = modeValueRangeX != null &&
                                ((modeValueRangeX.Contains("Auto") || modeValueRangeX.Contains("Manual")) &&
                                 Auto.Value == false);

                Enabled = Value.Enabled || Auto.Enabled;
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                Value.Updating = false;
                Auto.Updating = false;
            }
        }
    }
}
