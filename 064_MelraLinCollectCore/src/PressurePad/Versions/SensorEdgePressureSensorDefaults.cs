/*
 * One shared filter setup for SensorEdge plates: automatic default baseline zeroing, no noise
 * filter, and a threshold of 3 in kilograms-force.
 */
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToForce;

namespace MelraLin.Collect.Core.PressurePad.Versions;

public static class SensorEdgePressureSensorDefaults
{
    public static PressureFilterConfig FilterConfig { get; } = new PressureFilterConfig(
        ZeroSetFilter: BaselineConfig.AutoDefault,
        NoiseFilter: PressureNoiseFilterConfig.None,
        ThresholdFilter: new PressureThresholdFilterConfig(
            PressureThresholdFilterTypeEnum.KilogramsForce,
            3));
}
