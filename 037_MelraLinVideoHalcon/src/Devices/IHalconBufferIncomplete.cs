/*
 * Lets callers reach the setting HOpenScopeGeniCamTL loads for buffer_is_incomplete.
 */
using MelraLin.Video.Halcon.Settings;

namespace MelraLin.Video.Halcon.Devices;

public interface IHalconBufferIncomplete
{
    HSettingNumeric<long> IsBufferIncomplete { get; }
}
