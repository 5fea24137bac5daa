/*
 * Exposes a string open setting of a video device through the string override-value interface.
 * Value handling and device closing are inherited unchanged from the generic open-setting view
 * model.
 */
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Halcon.Settings;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon;

public sealed class HalconSettingOpenStringVM : HalconSettingOpenVM<string>, ISettingOverrideValueStringVM
{
    #region Constructors ----------------------------------------------------------------------------

    public HalconSettingOpenStringVM(IVideoDevice videoDevice, HSettingOpen<string> typedSetting, string category) : base(videoDevice, typedSetting, category)
    {
    }

    #endregion
}
