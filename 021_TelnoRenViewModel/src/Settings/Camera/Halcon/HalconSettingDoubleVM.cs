/*
 * Fixes the value setting view model to double for the double interface, adding no behaviour; the
 * range variant derives from it.
 */
using MelraLin.Video.Halcon.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon
{
    public class HalconSettingDoubleVM : HalconSettingValueVM<double>, ISettingExValueDoubleVM
    {
        public HalconSettingDoubleVM(HSettingNumeric<double> setting)
            : base(setting)
        {
        }
    }
}
