/*
 * Fixes the value setting view model to long for the long interface; the long range variant builds
 * on it.
 */
using MelraLin.Video.Halcon.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon
{
    public class HalconSettingLongVM : HalconSettingValueVM<long>, ISettingExValueLongVM
    {
        public HalconSettingLongVM(HSettingNumeric<long> setting)
            : base(setting)
        {
        }
    }
}
