/*
 * Fixes the array setting view model to long elements for the long-array interface, adding no
 * behaviour.
 */
using MelraLin.Video.Halcon.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon
{
    public sealed class HalconSettingArrayLongVM : HalconSettingArrayVM<long>, ISettingExArrayLongVM
    {
        public HalconSettingArrayLongVM(HSettingArray<long> setting)
            : base(setting)
        {
        }
    }
}
