/*
 * Pairs one device description with a read-only collection of device models; both are set once in
 * the constructor and never change afterward.
 */
using System.Collections.Generic;
using MelraLin.Collect.Core;
using MelraLin.MotionCatalyst.DomainModel;

namespace TelnoRen.Model.Interfaces
{
    public class DeviceDescriptionAndDevices
    {
        /// <summary>
        /// Stores both arguments as given, with no null checks.
        /// </summary>
        public DeviceDescriptionAndDevices(IDeviceDescription description, IReadOnlyCollection<IDataDeviceModel> devices)
        {
            Description = description;
            Devices = devices;
        }
        public IDeviceDescription Description { get; }
        public IReadOnlyCollection<IDataDeviceModel> Devices { get; }
    }
}
