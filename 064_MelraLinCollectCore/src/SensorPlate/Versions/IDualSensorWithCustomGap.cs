/*
 * Marks a dual sensor whose gap is adjustable and gives the largest gap allowed.
 */
using UnitsNet;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public interface IDualSensorWithCustomGap
{
    Length MaximumGap { get; }
}
