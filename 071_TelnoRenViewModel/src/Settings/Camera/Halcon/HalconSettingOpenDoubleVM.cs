/*
 * Exposes a double-valued open setting of a video device through the double override-value
 * interface. All reading, writing and device handling come from the generic open-setting view
 * model.
 */
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Halcon.Settings;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon;

public sealed class HalconSettingOpenDoubleVM : HalconSettingOpenVM<double>, ISettingOverrideValueDoubleVM
{
    #region Constructors ----------------------------------------------------------------------------

    public HalconSettingOpenDoubleVM(IVideoDevice videoDevice, HSettingOpen<double> typedSetting, string category) : base(videoDevice, typedSetting, category)
    {
    }

    #endregion
}
