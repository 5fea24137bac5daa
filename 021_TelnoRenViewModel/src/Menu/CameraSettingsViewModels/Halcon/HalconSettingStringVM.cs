/*
 * Exposes a string setting through the generic value view model, adding only the string value
 * interface and no behavior of its own.
 */
using MelraLin.Video.Halcon.Settings;
using TelnoRen.ViewModel.Interfaces;

#nullable enable

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels.Halcon
{
#pragma warning disable 1591
    public class HalconSettingStringVM : HalconSettingValueVM<string>, ISettingExValueStringVM
    {
        public HalconSettingStringVM(HSetting<string> setting) : base(setting)
        {
        }
    }
#pragma warning restore 1591
}
