/*
 * Binds an HSettingArray<string> to the string-array settings interface; reading, writing and
 * error logging all come from HalconSettingArrayVM<string>.
 */
using MelraLin.Utils;
using MelraLin.Video.Halcon.Settings;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon;
#pragma warning disable CA1031

public sealed class HalconSettingArrayStringVM : HalconSettingArrayVM<string>, ISettingExArrayStringVM
{
    public HalconSettingArrayStringVM(HSettingArray<string> setting) : base(setting)
    {
    }
}
