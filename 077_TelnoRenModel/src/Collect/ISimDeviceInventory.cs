using System.Collections.Generic;
using MelraLin.Collect.Core.SensorPlate.Versions;

namespace TelnoRen.Model.Collect;

/// <summary>
/// Layout-driven view over the simulated global device inventory. Given the active
/// sensor-plate layout (version + counts), returns the device list it should advertise
/// during the enumeration phase. Force and pressure indices are separate spaces,
/// so serial lookup is type-aware.
/// </summary>
public interface ISimDeviceInventory
{
    /// <summary>
    /// The returned list depends on both the plate version and the station count.
    /// </summary>
    IReadOnlyList<SimDeviceEntry> GetForcePlatesForLayout(ISensorPlateVersion version, int numStations);
    IReadOnlyList<SimDeviceEntry> GetPressurePadsForLayout(ISensorPlateVersion version, int numStations);
    /// <summary>
    /// Force plate and pressure pad indices are separate spaces, so a serial must be looked up with
    /// the method for its own device type.
    /// </summary>
    int LookupForcePlateIndex(string serial);
    int LookupPressurePadIndex(string serial);
    void ResetInventory();
}
