/*
 * Binds a long HSettingNumeric to the long settings interface and serves as the base of the range
 * view model.
 */
using MelraLin.Video.Halcon.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon;
#pragma warning disable CA1031

public class HalconSettingLongVM : HalconSettingValueVM<long>, ISettingExValueLongVM
{
    public HalconSettingLongVM(HSettingNumeric<long> setting) : base(setting)
    {
    }
}
