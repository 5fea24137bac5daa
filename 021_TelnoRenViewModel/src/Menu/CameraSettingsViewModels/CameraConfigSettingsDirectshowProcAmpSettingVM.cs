/*
 * A view model for one DirectShow ProcAmp property that pairs an integer value entry with an
 * Auto/Manual entry, both tied to the ProcAmp parent. UpdateAsync reads the device range, value,
 * mode and allowed modes into these entries. Updating flags stop two refreshes from overlapping.
 * Unlike the camera-control setting, each part is applied only when the device returns it, so a
 * missing range, mode or mode list leaves the matching fields as they were.
 */
using System;
using System.Threading.Tasks;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Video.DirectShow.Graph;
using MelraLin.WpfFramework.VM;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
    public class CameraConfigSettingsDirectshowProcAmpSettingVM : ViewModelBase,
        ICameraConfigSettingsDirectshowProcAmpSettingVM
    {
        private readonly DirectshowSettingMode _settingModeType;
        private readonly DirectshowSettingInt _settingValueType;
        private bool _enabled;

        public CameraConfigSettingsDirectshowProcAmpSettingVM(
            CameraConfigSettingsDirectshowProcAmpVM parent, string name,
            DirectshowSettingMode settingModeType, DirectshowSettingInt settingValueType)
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
            return UpdateSettingAsync(configurator);
        }

        /// <summary>
        /// The range is read before the value, and the value is read only when a range exists. So
        /// without a range, Value keeps its earlier number as well as its limits.
        /// </summary>
        private async Task UpdateSettingAsync(IDirectshowConfigurator configurator)
        {
            if (Value.Updating || Auto.Updating)
            {
                return;
            }

            Value.Updating = true;
            Auto.Updating = true;

            try
            {
                var rangeX = await configurator.GetIntSettingRangeAsync(_settingValueType);

                if (rangeX != null)
                {
                    Value.Increment = rangeX.Inc;
                    Value.Min = rangeX.Min;
                    Value.Max = rangeX.Max;
                    int valueX = await configurator.GetIntSettingValueAsync(_settingValueType);
                    // The device value is held inside Min..Max. For example, -5 with a range of
                    // 0..100 is stored as 0.
                    Value.Value = valueX.Clamp(rangeX.Min, rangeX.Max);
                }

                string modeValueX = await configurator.GetModeSettingValueAsync(_settingModeType);

                // A null mode leaves Auto.Value unchanged. Any non-null string other than "Auto"
                // turns it off.
                if (modeValueX != null)
                {
                    Auto.Value = modeValueX == "Auto";
                }

                var modeValueRangeX = await configurator.GetModeSettingRangeAsync(_settingModeType);

                // A null mode list leaves both Enabled flags at their last values. In that case
                // the row's Enabled flag below is still recomputed from them.
                if (modeValueRangeX != null)
                {
                    Auto.Enabled = modeValueRangeX.Contains("Auto") ||
                                   (modeValueRangeX.Contains("Manual") && modeValueRangeX.Count > 1);
                    // The value is editable only when a known mode exists and Auto is off. For
                    // example, modes {"Manual"} with Auto off give Value.Enabled true and
                    // Auto.Enabled false.
                    Value.Enabled = (modeValueRangeX.Contains("Auto") || modeValueRangeX.Contains("Manual")) &&
                                    Auto.Value == false;
                }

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
