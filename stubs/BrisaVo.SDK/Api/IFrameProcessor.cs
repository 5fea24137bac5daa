// Stand-in for the BrisaVo SDK (pressure-mat device SDK): the processing the SDK applies to each frame
// (calibration from the device settings).
using BrisaVo.SDK.Devices;

namespace BrisaVo.SDK.Api
{
    public interface IFrameProcessor
    {
        void Process(IDataFrame frame);
    }

    public interface IFrameProcessorFactory
    {
        IFrameProcessor Create(DeviceSettings settings);
    }
}
