// Stand-in for the BrisaVo SDK (pressure-mat device SDK): the device a driver file describes. No mat
// is attached here, so connecting finds no device, the state stays NotInitialized and no frame is read.
using System;
using BrisaVo.SDK.Exceptions;

namespace BrisaVo.SDK.Devices
{
    internal sealed class AbsentDevice : IDevice
    {
        public AbsentDevice(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public DeviceSettings Settings { get; } = new MexSettings { ReadingMode = MexReadingMode.Batch };

        public AcquisitionDeviceState DeviceState { get; private set; } = AcquisitionDeviceState.NotInitialized;

        public Exception LastError { get; private set; }

        public string GetSerialNumber() => null;

        public string GetFirmwareVersion() => null;

        public void Connect()
        {
            LastError = new MexException($"No device '{Name}' found on port '{((MexSettings)Settings).Port}'.");
            throw LastError;
        }

        public void Disconnect()
        {
            DeviceState = AcquisitionDeviceState.NotInitialized;
        }

        public int start()
        {
            LastError = new MexException($"Device '{Name}' is not connected.");
            return -1;
        }

        public void Stop()
        {
        }

        public IDataFrame ReadOne() => null;

        public IDataFrame getLast() => null;

        public IDataFrame[] GetAll() => Array.Empty<IDataFrame>();
    }
}
