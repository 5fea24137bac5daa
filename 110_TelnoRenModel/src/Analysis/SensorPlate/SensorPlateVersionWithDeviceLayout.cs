using MelraLin.Collect.Core.SensorPlate.Versions;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;

namespace TelnoRen.Model.Analysis.SensorPlate;

/// <inheritdoc />
public sealed record SensorPlateVersionWithDeviceLayout(
    ISensorPlateVersion Version,
    DeviceLayoutSetting DeviceLayout) : ISensorPlateVersionWithDeviceLayout;
