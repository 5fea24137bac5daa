// Stand-in for the BrisaVo SDK (pressure-mat device SDK): a mat device loaded from its driver file.
using System;

namespace BrisaVo.SDK.Devices
{
    public interface IDevice
    {
        DeviceSettings Settings { get; }

        AcquisitionDeviceState DeviceState { get; }

        Exception LastError { get; }

        string GetSerialNumber();

        string GetFirmwareVersion();

        void Connect();

        void Disconnect();

        int start();

        void Stop();

        IDataFrame ReadOne();

        IDataFrame getLast();

        IDataFrame[] GetAll();
    }
}
