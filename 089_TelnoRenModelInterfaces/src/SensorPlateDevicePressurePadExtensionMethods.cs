/*
 * Drops pressure pads whose identifier type is the motion analysis board, and builds the filtered
 * list immediately rather than filtering lazily.
 */
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Collect.HardwareVersions;

namespace TelnoRen.Model.Interfaces;

public static class SensorPlateDevicePressurePadExtensionMethods
{
    public static IEnumerable<SensorPlateDevicePressurePad> RemoveNonDetectablePressurePlates(
        this IEnumerable<SensorPlateDevicePressurePad> devices) =>
        devices
            .Where(pressurePad => pressurePad.Identifier.Type != PressurePadDeviceType.MotionAnalysisBoard)
            .ToList();
}
