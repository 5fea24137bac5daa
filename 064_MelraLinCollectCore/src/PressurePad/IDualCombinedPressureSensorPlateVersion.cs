using MelraLin.Collect.Core.SensorPlate.Versions;

namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Sensor plate version with two pressure pads that report as one combined device: one
/// identifier and one layout id (LayoutPressurePadId) cover both pads.
/// </summary>
public interface IDualCombinedPressureSensorPlateVersion : ISensorPlateWithPressure
{
}
