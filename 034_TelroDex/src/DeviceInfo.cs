using System;
using System.Drawing;

namespace TelroDex
{
    /// <summary>
    /// Description of one connected platform: serial and model number, channel names, sampling
    /// frequency and plate size in millimetres.
    /// </summary>
    public class DeviceInfo : IDisposable
    {
        public DeviceInfo(string serialNumber, string modelNumber, string[] channelNames, int samplingFreq, SizeF dimensions)
        {
            SerialNumber = serialNumber;
            ModelNumber = modelNumber;
            ChannelNames = channelNames;
            SamplingFreq = samplingFreq;
            Dimensions = dimensions;
        }

        public string SerialNumber { get; }

        public string ModelNumber { get; }

        public string[] ChannelNames { get; }

        public int SamplingFreq { get; }

        /// <summary>
        /// Plate height and width in millimetres.
        /// </summary>
        public SizeF Dimensions { get; }

        /// <summary>
        /// Holds no native resource of its own; disposing only marks it released.
        /// </summary>
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
