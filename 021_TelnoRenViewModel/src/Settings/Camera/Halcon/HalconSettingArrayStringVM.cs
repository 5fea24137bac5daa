/*
 * Fixes the array setting view model to string elements for the string-array interface, adding no
 * behaviour of its own.
 */
using MelraLin.Video.Halcon.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon
{
    public sealed class HalconSettingArrayStringVM : HalconSettingArrayVM<string>, ISettingExArrayStringVM
    {
        public HalconSettingArrayStringVM(HSettingArray<string> setting)
            : base(setting)
        {
        }
    }
}
