/*
 * Callback kinds; the GeniCamTL scope accepts four: callback_queue_overflow, transfer_end,
 * device_lost, ExposureEnd.
 */
namespace MelraLin.Video.Halcon.Devices;

public enum HCallbackTypes
{
    OTHER,
    callback_queue_overflow,
    transfer_end,
    device_lost,
    ExposureEnd,
    ExposureStart,
    FrameBurstStart,
    EventOverrun
}
