/*
 * Binds an open Halcon setting holding a double to the double override-value view model interface,
 * passing the video device, typed setting and category unchanged to the generic base.
 */
using MelraLin.Video.Core;
using MelraLin.Video.Halcon.Settings;
using TelnoRen.ViewModel.Interfaces;

#nullable enable

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels.Halcon
{
#pragma warning disable 1591
    public class HalconSettingOpenDoubleVM : HalconSettingOpenVM<double>, ISettingOverrideValueDoubleVM
    {
        public HalconSettingOpenDoubleVM(IVideoDevice videoDevice, HSettingOpen<double> typedSetting, string category)
            : base(videoDevice, typedSetting, category)
        {
        }
    }
#pragma warning restore 1591
}
