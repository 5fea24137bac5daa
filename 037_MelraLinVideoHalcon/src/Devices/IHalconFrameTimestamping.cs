/*
 * Lets callers reach the setting HOpenScopeGeniCamTL loads for buffer_timestamp.
 */
using MelraLin.Video.Halcon.Settings;

namespace MelraLin.Video.Halcon.Devices;

public interface IHalconFrameTimestamping
{
    HSettingNumeric<long> FrameTimeStamp { get; }
}
