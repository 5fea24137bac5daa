/*
 * Fixes the array setting view model to double elements for the double-array interface, adding no
 * behaviour of its own.
 */
using MelraLin.Video.Halcon.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon
{
    public sealed class HalconSettingArrayDoubleVM : HalconSettingArrayVM<double>, ISettingExArrayDoubleVM
    {
        public HalconSettingArrayDoubleVM(HSettingArray<double> setting)
            : base(setting)
        {
        }
    }
}
