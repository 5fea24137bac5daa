/*
 * Exposes a boolean Halcon setting through the generic value view model and adds only the boolean
 * view-model interfaces.
 */
using MelraLin.Video.Halcon.Settings;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels.Halcon
{
    public class HalconSettingBoolVM : HalconSettingValueVM<bool>, ISettingExValueBoolVM, ISettingValueBoolVM
    {
        public HalconSettingBoolVM(HSetting<bool> setting)
            : base(setting)
        {
        }
    }
}
