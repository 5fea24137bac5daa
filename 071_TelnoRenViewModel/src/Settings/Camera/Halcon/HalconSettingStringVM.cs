/*
 * Plain string view model for a device setting: the generic value view model fixed to string and
 * tagged with the string-value interface for the view.
 */
using MelraLin.Video.Halcon.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon;

public class HalconSettingStringVM : HalconSettingValueVM<string>, ISettingExValueStringVM
{
    #region Constructors ----------------------------------------------------------------------------

    public HalconSettingStringVM(HSetting<string> setting) : base(setting)
    {
    }

    #endregion
}
