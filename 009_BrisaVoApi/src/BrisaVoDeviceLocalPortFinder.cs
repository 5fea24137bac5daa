/*
 * Lists device locations by delegating to an SDK port finder created with the factory argument
 * false.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using BrisaVo.SDK.Api;
using BrisaVo.SDK.Devices;

namespace BrisaVo.Api
{
    /// <summary>
    /// Local port finder.
    /// </summary>
    public class BrisaVoDeviceLocalPortFinder : IBrisaVoDevicePortFinder
    {
        /// <summary>
        /// Created once per instance; every Find call reuses it.
        /// </summary>
        private readonly SDK.Api.IDevicePortFinder _origin;

        /// <inheritdoc />
        public BrisaVoDeviceLocalPortFinder()
        {
            _origin = SdkServiceLocator.DevicePortFinderFactory().Create(false);
        }

        /// <inheritdoc />
        public IEnumerable<DeviceLocation> Find()
        {
            return _origin.Find();
        }
    }
}
