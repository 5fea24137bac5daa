/*
 * Resolves a force plate's width and length in meters for a sensor plate version. Multi-plate
 * versions are matched by layout device id against their descriptor list, and other versions fall
 * back to their single ForcePlate. Each miss logs a warning and returns false with both outputs at
 * 0.
 */
using System;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public static class ForcePlateVersionHelper
{

    public static bool TryGetForcePlateDimensions(ISensorPlateVersion sensorPlateVersion, Guid layoutDeviceId, out double width, out double length)
    {
        width = 0;
        length = 0;
        if (sensorPlateVersion == null)
        {
            return false;
        }

        // For multi-plate versions only the descriptor list is searched, so the single ForcePlate
        // value is never consulted here, even when one was passed to the constructor.
        if (sensorPlateVersion is IMultiForceSensorPlateVersion multiForceSensorPlateVersion)
        {
            foreach (var forcePlateDescriptor in multiForceSensorPlateVersion.ForcePlates)
            {
                if (forcePlateDescriptor.LayoutDeviceId == layoutDeviceId)
                {
                    width = forcePlateDescriptor.Size.Size.X.Meters;
                    length = forcePlateDescriptor.Size.Size.Y.Meters;
                    return true;
                }
            }
            Log.Model.Warn($"Force plate layout device ID {layoutDeviceId} doesn't match known plate IDs");
            return false;
        }

        // On the single-plate path layoutDeviceId plays no part, and the plate's Width and Length
        // feed the outputs directly.
        if (sensorPlateVersion.ForcePlate != null)
        {
            width = sensorPlateVersion.ForcePlate.Width.Meters;
            length = sensorPlateVersion.ForcePlate.Length.Meters;
            return true;
        }
        else
        {
            Log.Model.Warn($"Missing force plate version information for sensor plate version {sensorPlateVersion.Version}");
        }

        return false;
    }
}
