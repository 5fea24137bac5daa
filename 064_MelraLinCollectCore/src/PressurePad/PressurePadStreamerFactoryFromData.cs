/*
 * Builds data-driven pressure pad streamers that replay a shared raw pressure data source instead
 * of reading hardware. The device type, data source and clock factory are fixed at construction,
 * and each identifier passed in gets a new streamer over that same source.
 */
using System;
using MelraLin.Utils.Time;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.Core.PressurePad
{
    public class PressurePadStreamerFactoryFromData : IHardwareSystemStreamerFactory<PressurePadIdentifier, IPressurePadStreamer>
    {
        private readonly DataSource<RawPressureSample> _data;
        private readonly IPrecisionClockFactory _clockFactory;
        private readonly PressurePadDeviceType _deviceType;

        public PressurePadStreamerFactoryFromData(PressurePadDeviceType deviceType, DataSource<RawPressureSample> data, IPrecisionClockFactory clockFactory)
        {
            _deviceType = deviceType;
            _data = data ?? throw new ArgumentNullException(nameof(data));
            _clockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));
        }

        public IPressurePadStreamer TryCreateStreamer(PressurePadIdentifier identifier)
        {
            // A new streamer is built on every call, so this never returns null.
            return new PressurePadStreamerDataDriven(_deviceType, _data, identifier, _clockFactory);
        }
    }
}
