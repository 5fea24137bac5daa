/*
 * Mirrors the force plate fake for pressure pads: an editable in-memory list of connection records
 * served as a connectivity service, with Devices projecting records to identifiers and removals
 * reaching lists already read from it. TryGetAddress differs, falling back to a newly constructed
 * address when nothing matches. Dispose releases the list, then the base.
 */
using System;
using System.Linq;
using DynamicData;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.Core.PressurePad
{
    public class HardwareSystemConnectivityServicePressurePadFake : HardwareSystemConnectivityServiceBase<PressurePadDeviceType,PressurePadIdentifier>, IPressurePadConnectivityService
    {
        private readonly SourceList<PressurePadConnectionInfo> _devices = new SourceList<PressurePadConnectionInfo>();

        public HardwareSystemConnectivityServicePressurePadFake(
            PressurePadDeviceType deviceType,
            params PressurePadConnectionInfo[] devices)
            : base(deviceType)
        {

            // Type is kept apart from the base Types array; assigning it later does not change
            // Types.
            Type = deviceType;
            if (devices != null)
            {
                _devices.AddRange(devices);
            }
        }

        public override DynamicData.IObservableList<PressurePadIdentifier> Devices
        {
            get
            {
                // Every read builds a new derived list over _devices that tracks later adds and
                // removals.
                return _devices.Connect().
                    Transform(connectionInfo => connectionInfo.Identifier).AsObservableList();
            }
        }
        private bool _isDisposed ;

        public PressurePadDeviceType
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

        public PressurePadAddress? TryGetAddress(PressurePadIdentifier identifier)
        {
            // DefaultIfEmpty puts new PressurePadAddress() into an empty match sequence, so
            // FirstOrDefault returns that address; with duplicate identifiers the first record
            // wins.
            return _devices.Items.Where(x => x.Identifier.Equals(identifier)).Select(x => x.Address).DefaultIfEmpty(new PressurePadAddress()).
                FirstOrDefault();
        }

        public void RemoveDevice(PressurePadIdentifier identifier)
        {
            // With records A, B, B and identifier B the scan stops at index 1, so only the first B
            // is removed; no match throws ArgumentException.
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
