/*
 * Carries one frame of a single device's channel values with its frame time; the wrapper builds
 * one per delivered frame.
 */
using MelraLin.Collect.Core.ForcePlate;
using TelroDex;

namespace MelraLin.Collect.Torbetro.Wrappers;

public readonly struct DataEventForDevice
{
    public readonly IReadOnlyList<float> DataForDevice;
    public readonly TimeSpan FrameTime;

    public DataEventForDevice(IReadOnlyList<float> dataForDevice, TimeSpan frameTime)
    {
        DataForDevice = dataForDevice;
        FrameTime = frameTime;
    }
}
