/*
 * Builds fixed default stances, two foot positions with no time stamp, for use when no measured
 * stance is taken. GetSportOverrideStance has a case for ski jumping only; it needs a force plate
 * version and places the feet using the plate depth, a heel-edge offset and the foot length.
 * GetFullForcePlateStance sets baseball feet front and back, and every other sport side by side
 * with a chosen width. GetPlateHeelOffsetFromEdge supplies the heel-edge distance for the plate
 * versions it recognises.
 */
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.ObvaNex;
using MelraLin.ObvaNex.Dto;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;
using TelnoRen.Services.Logging;
using UnitsNet;

namespace TelnoRen.Model.Analysis
{
    using System;

    public static class StanceHelper
    {
        /// <summary>
        /// Throws on a null plate version; returns null when the version has no force plate or the
        /// sport is not ski jumping.
        /// </summary>
        public static IStanceInfo GetSportOverrideStance(ISensorPlateVersion sensorPlateVersion, SportEnum sport, Length footLength, bool isLeftHanded)
        {
            if (sensorPlateVersion == null) throw new ArgumentNullException(nameof(sensorPlateVersion));

            var fpVersion = sensorPlateVersion.ForcePlate;
            if (fpVersion is null) return null;

            switch (sport)
            {
                case SportEnum.SkiJumping:
                {
                    // dual plates are centered at the origin
                    Length2d layoutOffset = Length2d.Zero;

                    // use generic 26 cm (10.24 inch) foot length if none is given
                    if (footLength == Length.Zero)
                    {
                        // Only exactly zero triggers the fallback; any other value, negative
                        // included, is used as given.
                        footLength = Length.FromCentimeters(26);
                        Log.Model.Warn("No foot length provided, falling back to 26cm");
                    }

                    var plateHeelOffset = GetPlateHeelOffsetFromEdge(sensorPlateVersion);
                    // its necessary to move the layout origin towards the center of the foot 
                    // (i.e. shift the origin of the camera view towards the toes), so subtract half of the typical foot length from the offset
                    var startOffset = footLength * 0.5;
                    // Y moves from the plate centre back to the heel edge, then forward by the
                    // heel offset and half a foot. For example, a 60 cm deep plate, the 14.5 cm
                    // offset and the 26 cm fallback foot give -0.30 + 0.145 + 0.13 = -0.025 m.
                    var offset = layoutOffset + new Length2d(
                        0.0,
                        -fpVersion.Dimensions.Y.Meters * 0.5 + plateHeelOffset.Meters + startOffset.Meters
                    );

                    // Feet sit 15 cm either side of the offset on X, with left on the positive
                    // side.
                    var stanceWidth = Length.FromCentimeters(30);
                    var left = offset + new Length2d(stanceWidth / 2, Length.Zero);
                    var right = offset - new Length2d(stanceWidth / 2, Length.Zero);

                    return new StanceInfoForce(TimeSpan.Zero, left, right, isLeftHanded);
                }
            }
            return null;
        }

        /// <summary>
        /// stanceWidthCm is ignored for baseball, which always uses a fixed 80 cm spacing.
        /// </summary>
        public static IStanceInfo GetFullForcePlateStance(SportEnum sport, bool isLeftHanded, double stanceWidthCm = 30.0)
        {
            switch (sport)
            {
                case SportEnum.Baseball:
                {
                    // Baseball separates the feet along Y instead of X: with the -40 cm offset,
                    // left ends at (0, 0) and right at (0, -80) cm.
                    Length2d layoutOffset = Length2d.FromCentimeters(0, -40);

                    const double stanceWidth = 80.0; // cm

                    var stanceLength = Length.FromCentimeters(stanceWidth);
                    var left = layoutOffset + new Length2d(Length.Zero, stanceLength / 2);
                    var right = layoutOffset - new Length2d(Length.Zero, stanceLength / 2);

                    return new StanceInfoForce(TimeSpan.Zero, left, right, isLeftHanded);
                }
                default:
                {
                    var layoutOffset = Length2d.FromCentimeters(0, 0);
                    var stanceWidth = Length.FromCentimeters(stanceWidthCm);

                    // With the default 30 cm, left is at (15, 0) cm and right at (-15, 0) cm.
                    var left = layoutOffset + new Length2d(stanceWidth / 2, Length.Zero);
                    var right = layoutOffset - new Length2d(stanceWidth / 2, Length.Zero);

                    return new StanceInfoForce(TimeSpan.Zero, left, right, isLeftHanded);
                }
            }
        }

        /// <summary>
        /// Returns the cm distance a sensor plate origin is located away from the heel side edge of the person run-up.
        /// </summary>
        private static Length GetPlateHeelOffsetFromEdge(ISensorPlateVersion sensorPlateVersion)
        {
            // Versions 17 and 11 share the 4.5 cm offset; any other version logs a warning and
            // returns zero, so the ski-jump offset then gets no heel correction.
            switch (sensorPlateVersion)
            {
                case SensorPlateVersion16_TorbetroForcePlate5098 _:
                    return Length.FromCentimeters(14.5);
                case SensorPlateVersion17_TorbetroForcePlate5098_skijumphack _:
                case SensorPlateVersion11_TorbetroForcePlate4060 _:
                    return Length.FromCentimeters(4.5);
            }

            Log.Model.Warn($"Using unsupported sensor plate {sensorPlateVersion}");
            return Length.Zero;
        }
    }
}
