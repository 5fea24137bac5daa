/*
 * Chains device filters: each link filters the device collection and hands its result to the next
 * link, so the last link's output is returned.
 */
using System.Collections.Generic;

namespace MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate
{
    public abstract class CompositePlateFilter
    {
        private CompositePlateFilter _next;

        protected abstract IReadOnlyCollection<IDeviceDescription> ProcessDevices(IReadOnlyCollection<IDeviceDescription> devices);

        public IReadOnlyCollection<IDeviceDescription> Process(IReadOnlyCollection<IDeviceDescription> devices)
        {
            var filteredDevices = ProcessDevices(devices);
            return _next == null ? filteredDevices : _next.Process(filteredDevices);
        }

        /// <summary>
        /// Returns the added filter so calls chain, as in a.RegisterNext(b).RegisterNext(c); a
        /// second call replaces the earlier next link.
        /// </summary>
        public CompositePlateFilter RegisterNext(CompositePlateFilter nextFilter)
        {
            _next = nextFilter;
            return _next;
        }
    }
}
