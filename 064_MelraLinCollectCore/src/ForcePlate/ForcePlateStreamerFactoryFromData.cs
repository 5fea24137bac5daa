/*
 * Builds data-driven force plate streamers that replay a shared data source instead of reading
 * hardware. The device type, data version, data source and clock factory are fixed when the
 * factory is built, and each requested identifier gets its own streamer over that same source.
 */
using System;
using MelraLin.Utils.Time;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.Core.ForcePlate
{
    public class ForcePlateStreamerFactoryFromData : IHardwareSystemStreamerFactory<ForcePlateIdentifier, IForcePlateStreamer>
    {
        private readonly DataSource<ForceSample> _data;
        private readonly IPrecisionClockFactory _clockFactory;
        private readonly ForcePlateDeviceType _deviceType;
        private readonly ForcePlateDataVersion _dataVersion;

        public ForcePlateStreamerFactoryFromData(ForcePlateDeviceType deviceType, ForcePlateDataVersion dataVersion, DataSource<ForceSample> data, IPrecisionClockFactory clockFactory)
        {
            _deviceType = deviceType;
            _dataVersion = dataVersion;
            _data = data ?? throw new ArgumentNullException(nameof(data));
            _clockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));
        }

        public IForcePlateStreamer TryCreateStreamer(ForcePlateIdentifier identifier)
        {
            // A new streamer is built on every call, so this never returns null even though the
            // method is named TryCreateStreamer.
            return new ForcePlateStreamerDataDriven(_deviceType, _dataVersion, _data, identifier, _clockFactory);
        }
    }
}
