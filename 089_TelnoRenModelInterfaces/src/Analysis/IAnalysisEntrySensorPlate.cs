/*
 * Gives the active device layout and the sensor plate version, without deriving from
 * IAnalysisEntry.
 */
using MelraLin.Collect.Core.SensorPlate.Versions;
using MotionCatalyst.Settings.Program;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IAnalysisEntrySensorPlate
{
    DeviceLayoutSetting ActiveLayout { get; }

    ISensorPlateVersion SensorPlateVersion { get; }
}
