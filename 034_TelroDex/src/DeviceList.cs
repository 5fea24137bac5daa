using System.Collections;
using System.Collections.Generic;

namespace TelroDex
{
    /// <summary>
    /// The connected platforms in the order the device layer lists them, as handed to
    /// <see cref="ITorbetroDeviceEvents.DeviceSortEvent"/>.
    /// </summary>
    public class DeviceList : IEnumerable
    {
        private readonly List<DeviceInfo> _devices;

        public DeviceList(IEnumerable<DeviceInfo> devices)
        {
            _devices = new List<DeviceInfo>(devices);
        }

        public int Count => _devices.Count;

        public DeviceInfo this[int index] => _devices[index];

        public IEnumerator GetEnumerator() => _devices.GetEnumerator();
    }
}
