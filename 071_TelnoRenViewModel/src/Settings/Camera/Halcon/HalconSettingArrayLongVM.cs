/*
 * Binds an HSettingArray<long> to the long-array settings interface; reading, writing and error
 * logging all come from HalconSettingArrayVM<long>.
 */
using MelraLin.Utils;
using MelraLin.Video.Halcon.Settings;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon;
#pragma warning disable CA1031

public sealed class HalconSettingArrayLongVM : HalconSettingArrayVM<long>, ISettingExArrayLongVM
{
    public HalconSettingArrayLongVM(HSettingArray<long> setting) : base(setting)
    {
    }
}
