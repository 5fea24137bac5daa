/*
 * Lets callers reach the setting HOpenScopeGeniCamTL loads for num_buffers_underrun.
 */
using MelraLin.Video.Halcon.Settings;

namespace MelraLin.Video.Halcon.Devices;

public interface IHalconReportBufferUnderrun
{
    HSettingNumeric<long> TotalBufferUnderrun { get; }
}
