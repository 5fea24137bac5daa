using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

/// <summary>
/// Adds the built-in gap between the two sensors to a plate version with a layout.
/// </summary>
public interface IDualSensorPlateVersion : ISensorPlateWithLayout
{
    /// <summary>
    /// Actual internal gap, not adjustable gap. See <see cref="IDualSensorWithCustomGap"/> for adjustable gap.
    /// </summary>
    Length InternalGap { get; }
}
