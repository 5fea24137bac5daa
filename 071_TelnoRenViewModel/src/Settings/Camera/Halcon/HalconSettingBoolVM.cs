/*
 * Binds a boolean HSetting to the bool settings interface; all value handling comes from
 * HalconSettingValueVM<bool>.
 */
using MelraLin.Video.Halcon.Settings;
using MotionCatalyst.Logging;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon;
#pragma warning disable CA1031

public sealed class HalconSettingBoolVM : HalconSettingValueVM<bool>, ISettingExValueBoolVM
{
    public HalconSettingBoolVM(HSetting<bool> setting) : base(setting)
    {
    }
}
