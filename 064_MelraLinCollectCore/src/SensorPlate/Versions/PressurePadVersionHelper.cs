/*
 * Reads pressure pad geometry from a sensor plate version in meters. Both methods zero their
 * outputs first, then log a warning and return false when the version or its pressure pad is null.
 * Otherwise they read TotalArea and, for the sensitive area, subtract the margins from it.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public static class PressurePadVersionHelper
{

    public static bool TryGetPressurePadDimensions(ISensorPlateVersion sensorPlateVersion, out double width, out double length)
    {
        width = 0;
        length = 0;
        
        if (sensorPlateVersion?.PressurePad == null)
        {
            // A null version is logged as version 0.
            Log.Model.Warn($"Missing pressure pad version information for sensor plate version {sensorPlateVersion?.Version ?? 0}");
            return false;
        }

        width = sensorPlateVersion.PressurePad.TotalArea.X.Meters;
        length = sensorPlateVersion.PressurePad.TotalArea.Y.Meters;
        return true;
    }

    public static bool TryGetPressurePadSensitiveArea(ISensorPlateVersion sensorPlateVersion, out SIMargins sensitiveAreaMargins,
        out double sensitiveAreaWidth, out double sensitiveAreaLength)
    {
        sensitiveAreaMargins = default;
        sensitiveAreaWidth = 0;
        sensitiveAreaLength = 0;
        
        if (sensorPlateVersion?.PressurePad == null)
        {
            Log.Model.Warn($"Missing pressure pad version information for sensor plate version {sensorPlateVersion?.Version ?? 0}");
            return false;
        }

        sensitiveAreaMargins = sensorPlateVersion.PressurePad.SensitiveAreaMargins;
        var totalWidth = sensorPlateVersion.PressurePad.TotalArea.X.Meters;
        var totalLength = sensorPlateVersion.PressurePad.TotalArea.Y.Meters;
        var sensitiveLeft = sensitiveAreaMargins.Left.Meters;
        var sensitiveRight = sensitiveAreaMargins.Right.Meters;
        var sensitiveTop = sensitiveAreaMargins.Top.Meters;
        var sensitiveBottom = sensitiveAreaMargins.Bottom.Meters;

        // Example: a 0.986 by 0.505 m pad with left and right margins of 0.01 m and top and bottom
        // margins of 0.02 m gives 0.966 by 0.465 m. No lower bound is applied, so margins larger
        // than the total give a negative result.
        sensitiveAreaWidth = totalWidth - sensitiveLeft - sensitiveRight;
        sensitiveAreaLength = totalLength - sensitiveTop - sensitiveBottom;
        return true;
    }
}
