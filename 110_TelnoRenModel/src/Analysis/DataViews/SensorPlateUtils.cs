/*
 * Builds the sensor plate version to use for a session, wrapping it in a rotated version when a
 * rotation applies.
 */
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.ObvaNex.Dto;
using UnitsNet;
using UnitsNet.Extensions.NumberToAngle;
using UnitsNet.Units;

namespace TelnoRen.Model.Analysis.DataViews
{
    public static class SensorPlateUtils
    {
        public static ISensorPlateVersion GetRotatedSensorPlateVersion(
            int sensorPlateVersionNumber,
            SportEnum sport,
            bool isLeftHanded,
            Angle? rotateForcePlateDegreesCcw)
        {
            var sensorPlateVersion = SensorPlateVersions.GetFromVersionNumber(sensorPlateVersionNumber);

            // A null rotation counts as zero degrees.
            var rotation = rotateForcePlateDegreesCcw ?? new Angle();

            if (sport == SportEnum.Golf && isLeftHanded)
            {
                // Left-handed golf turns the plate by an extra 180 degrees; for example a
                // requested 90 becomes 270, and a requested 180 becomes 360, which is not 0 and so
                // is still wrapped.
                rotation += 180.Degrees();
            }

            // Only an exact total of zero degrees returns the unrotated base version.
            if (rotation.Degrees == 0d)
            {
                return sensorPlateVersion;
            }

            return new RotatedSensorPlateVersion(
                sensorPlateVersion,
                rotation,
                false);
        }
    }
}
