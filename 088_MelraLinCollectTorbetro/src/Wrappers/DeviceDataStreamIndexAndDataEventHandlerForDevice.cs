/*
 * Declares a value type holding a device index, row offset and stride, and a delegate that passes
 * one device's info, DataFrame and channel layout array to a handler.
 */
using System.Reactive.Subjects;
using TelroDex;
using DynamicData;
using TelnoRen.Services.Logging;

using MelraLin.Utils;

namespace MelraLin.Collect.Torbetro.Wrappers
{
    internal struct DeviceDataStreamIndex
    {
        public int DeviceIndex { get; set; }
        public int RowOffset { get; set; }
        public int Stride { get; set; }
    }

    public delegate void DataEventHandlerForDevice(
        DeviceInfo deviceInfo, DataFrame dataForDevice, int[] channelLayout);
}
