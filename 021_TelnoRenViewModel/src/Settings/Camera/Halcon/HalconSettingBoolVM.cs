/*
 * Fixes the value setting view model to bool for the boolean interface, adding no behaviour.
 */
using MelraLin.Video.Halcon.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon
{
    public sealed class HalconSettingBoolVM : HalconSettingValueVM<bool>, ISettingExValueBoolVM
    {
        public HalconSettingBoolVM(HSetting<bool> setting)
            : base(setting)
        {
        }
    }
}
