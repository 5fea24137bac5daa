// Stand-in for the National Instruments NI-DAQmx .NET API: a DAQ device loaded by name. DaqSystem lists no devices, so
// none is ever loaded.
using System;

namespace NationalInstruments.DAQmx
{
    public class Device : IDisposable
    {
        internal Device(string deviceId, long serialNumber)
        {
            DeviceID = deviceId;
            SerialNumber = serialNumber;
        }

        public string DeviceID { get; }

        public long SerialNumber { get; }

        public void Dispose()
        {
        }
    }
}
