/*
 * Bundles a sensor plate version, its device layout setting and its configuration state into one
 * immutable value.
 */
using MelraLin.Collect.Core.SensorPlate.Versions;
using MotionCatalyst.Settings.Program;

namespace TelnoRen.Model.Interfaces.Hardware;

public sealed record ActivePlate(ISensorPlateVersion Version, DeviceLayoutSetting Layout, SensorPlateConfigurationState State);
