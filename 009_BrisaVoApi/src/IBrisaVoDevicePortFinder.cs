using System.Collections.Generic;
using JetBrains.Annotations;
using BrisaVo.SDK.Devices;

namespace BrisaVo.Api
{
    /// <summary>
    /// Port finder API.
    /// </summary>
    public interface IBrisaVoDevicePortFinder
    {
        /// <summary>
        /// Find available BrisaVo devices.
        /// </summary>
        /// <returns>Locations of the found devices.</returns>
        [NotNull]
        IEnumerable<DeviceLocation> Find();
    }
}
