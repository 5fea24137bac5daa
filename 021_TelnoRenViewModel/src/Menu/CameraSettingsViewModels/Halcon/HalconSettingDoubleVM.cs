/*
 * Binds a numeric double Halcon setting to the generic value view model and adds only the
 * double-specific view-model interfaces.
 */
using MelraLin.Video.Halcon.Settings;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels.Halcon
{
    public class HalconSettingDoubleVM : HalconSettingValueVM<double>, ISettingValueDoubleVM, ISettingExValueDoubleVM
    {
        public HalconSettingDoubleVM(HSettingNumeric<double> setting)
            : base(setting)
        {
        }
    }
}
