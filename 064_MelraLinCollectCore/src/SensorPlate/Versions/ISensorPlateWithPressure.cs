/*
 * Sensor plate version with a pressure pad that adds the pad's layout identifier and redeclares
 * its PressurePad version.
 */
using MelraLin.Collect.Core.PressurePad.Versions;
using System;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public interface ISensorPlateWithPressure : ISensorPlateVersion
{
    Guid LayoutPressurePadId { get; }
    PressurePadVersion PressurePad { get; }
}
