// Stand-in for the BrisaVo SDK (pressure-mat device SDK): hands out the SDK's services. No mat is
// attached here: port finders find none, a driver file gives a device that is never found.
using System.Collections.Generic;
using System.IO;
using BrisaVo.SDK.Devices;
using BrisaVo.SDK.Exceptions;

namespace BrisaVo.SDK.Api
{
    public static class SdkServiceLocator
    {
        public static IFrameProcessorFactory FrameProcessorFactory() => new NoFrameProcessorFactory();

        public static IDevicePortFinderFactory DevicePortFinderFactory() => new NoDevicePortFinderFactory();

        public static IMxdFileLoader MxdFileLoader() => new DriverFileLoader();

        public static IBinarySerializer Serializer() => new DriverFileSerializer();

        private sealed class NoFrameProcessorFactory : IFrameProcessorFactory
        {
            public IFrameProcessor Create(DeviceSettings settings) => new NoFrameProcessor();
        }

        private sealed class NoFrameProcessor : IFrameProcessor
        {
            // No frames arrive without a device, so there is nothing to process.
            public void Process(IDataFrame frame)
            {
            }
        }

        private sealed class NoDevicePortFinderFactory : IDevicePortFinderFactory
        {
            public IDevicePortFinder Create(bool network) => new NoDevicePortFinder();
        }

        private sealed class NoDevicePortFinder : IDevicePortFinder
        {
            public IEnumerable<DeviceLocation> Find() => new DeviceLocation[0];

            public DeviceLocation CheckPort(string portName) =>
                throw new MexException($"No device found on port '{portName}'.");
        }

        private sealed class DriverFileLoader : IMxdFileLoader
        {
            public T Load<T>(MxdFileSource source) where T : class
            {
                if (source.Path != null && !File.Exists(source.Path))
                    throw new FileNotFoundException("Device driver file not found.", source.Path);
                return new AbsentDevice(source.Name) as T;
            }
        }

        private sealed class DriverFileSerializer : IBinarySerializer
        {
            public void Serialize(Stream stream, object value) =>
                throw new MexException("The device driver format is not available without the device SDK.");
        }
    }
}
