/*
 * Lists device locations by delegating to an SDK port finder created with the factory argument
 * true.
 */
using System.Collections.Generic;
using BrisaVo.SDK.Api;
using BrisaVo.SDK.Devices;

namespace BrisaVo.Api
{
    /// <summary>
    /// Network port finder.
    /// </summary>
    public class BrisaVoDeviceNetworkPortFinder : IBrisaVoDevicePortFinder
    {
        private readonly IDevicePortFinder _origin;

        /// <inheritdoc />
        public BrisaVoDeviceNetworkPortFinder()
        {
            // Differs from BrisaVoDeviceLocalPortFinder only in this argument.
            _origin = SdkServiceLocator.DevicePortFinderFactory().Create(true);
        }

        /// <inheritdoc />
        public IEnumerable<DeviceLocation> Find()
        {
            return _origin.Find();
        }
    }
}
