/*
 * Binds a numeric long Halcon setting to the generic value view model and adds only the
 * long-specific interfaces.
 */
using MelraLin.Video.Halcon.Settings;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels.Halcon
{
    public class HalconSettingLongVM : HalconSettingValueVM<long>, ISettingValueLongVM, ISettingExValueLongVM
    {
        public HalconSettingLongVM(HSettingNumeric<long> setting)
            : base(setting)
        {
        }
    }
}
