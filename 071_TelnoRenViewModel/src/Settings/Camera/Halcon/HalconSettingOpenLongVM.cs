/*
 * Exposes a long-valued open setting of a video device through the long override-value interface.
 * Its constructor only forwards the device, typed setting and category to the generic open-setting
 * view model.
 */
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Halcon.Settings;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon;

public sealed class HalconSettingOpenLongVM : HalconSettingOpenVM<long>, ISettingOverrideValueLongVM
{
    #region Constructors ----------------------------------------------------------------------------

    public HalconSettingOpenLongVM(IVideoDevice videoDevice, HSettingOpen<long> typedSetting, string category) : base(videoDevice, typedSetting, category)
    {
    }

    #endregion
}
