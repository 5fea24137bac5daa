/*
 * Exposes a boolean open setting of a video device to the view through the bool override-value
 * interface. It adds nothing beyond the generic open-setting view model, which receives its
 * arguments unchanged.
 */
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Halcon.Settings;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon;

public sealed class HalconSettingOpenBoolVM : HalconSettingOpenVM<bool>, ISettingOverrideValueBoolVM
{
    #region Constructors ----------------------------------------------------------------------------

    public HalconSettingOpenBoolVM(IVideoDevice videoDevice, HSettingOpen<bool> typedSetting, string category) : base(videoDevice, typedSetting, category)
    {
    }

    #endregion
}
