/*
 * Keeps an editable in-memory list of force plate connection records and serves it as a
 * connectivity service with no real discovery behind it. Devices projects records to identifiers,
 * TryGetAddress and RemoveDevice find records by identifier, and lists already read from Devices
 * follow later removals. Dispose releases the list, then the base.
 */
using System;
using System.Linq;
using DynamicData;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.Core.ForcePlate
{
    public class HardwareSystemConnectivityServiceForcePlateFake : HardwareSystemConnectivityServiceBase<ForcePlateDeviceType,ForcePlateIdentifier>, IForcePlateConnectivityService
    {
        private readonly SourceList<ForcePlateConnectionInfo> _devices = new SourceList<ForcePlateConnectionInfo>();

        public HardwareSystemConnectivityServiceForcePlateFake(
            ForcePlateDeviceType deviceType,
            params ForcePlateConnectionInfo[] devices)
            : base(deviceType)
        {

            // Type is separate from the base Types array, so setting it later leaves Types
            // unchanged.
            Type = deviceType;
            if (devices != null)
            {
                _devices.AddRange(devices);
            }
        }

        public override DynamicData.IObservableList<ForcePlateIdentifier> Devices
        {
            // Each read builds a new derived list over _devices that keeps tracking later adds and
            // removals.
            get
            {
                return _devices.Connect().
                    Transform(connectionInfo => connectionInfo.Identifier).AsObservableList();
            }
        }
        private bool _isDisposed ;

        public ForcePlateDeviceType
            Type
        {
            get;
            set;
        }

        public override void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _devices.Dispose();
            }
            finally
            {
                base.Dispose();
                _isDisposed = true;
            }
        }

        public ForcePlateAddress? TryGetAddress(ForcePlateIdentifier identifier)
        {
            // When nothing matches, the result is FirstOrDefault's default for the address type;
            // with duplicate identifiers the first record wins.
            return _devices.Items.Where(x => x.Identifier.Equals(identifier)).Select(x => x.Address).
                FirstOrDefault();
        }

        public void RemoveDevice(ForcePlateIdentifier identifier)
        {
            // Scans for the first record whose identifier matches; for records A, B, B and
            // identifier B, itemIndex ends as 1 and only that first B is removed.
            var itemIndex = -1;
            var index = 0;
            foreach (var connectionInfo in _devices.Items)
            {
                if (connectionInfo.Identifier.Equals(identifier))
                {
                    itemIndex = index;
                    break;
                }

                index++;
            }

            if (itemIndex == -1)
            {
                throw new ArgumentException($"Could not remove the item with id {identifier} since it is not part of the devices");
            }

            _devices.RemoveAt(itemIndex);

        }

        public void RemoveAllDevices()
        {
            _devices.Clear();
        }
    }
}
