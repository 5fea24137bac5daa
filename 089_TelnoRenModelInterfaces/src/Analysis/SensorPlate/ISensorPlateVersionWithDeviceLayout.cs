/*
 * Couples an ISensorPlateVersion with a DeviceLayoutSetting as one read-only pair.
 */
using MelraLin.Collect.Core.SensorPlate.Versions;

using MotionCatalyst.Settings.Program;

namespace TelnoRen.Model.Interfaces.Analysis.SensorPlate;

public interface ISensorPlateVersionWithDeviceLayout
{
    ISensorPlateVersion Version { get; }
    DeviceLayoutSetting DeviceLayout { get; }
}
