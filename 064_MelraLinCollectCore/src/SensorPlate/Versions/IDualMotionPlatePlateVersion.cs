namespace MelraLin.Collect.Core.SensorPlate.Versions;

/// <summary>
/// Dual motion plate: two force plates of one force plate version, with a pressure pad over them.
/// </summary>
public interface IDualMotionPlatePlateVersion : IDualForceSensorPlateVersion, ISensorPlateWithPressure
{
}
