/*
 * Binds a double HSettingNumeric to the double settings interface and serves as the base of the
 * range view model.
 */
using MelraLin.Video.Halcon.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon;
#pragma warning disable CA1031

public class HalconSettingDoubleVM : HalconSettingValueVM<double>, ISettingExValueDoubleVM
{
    public HalconSettingDoubleVM(HSettingNumeric<double> setting) : base(setting)
    {
    }
}
