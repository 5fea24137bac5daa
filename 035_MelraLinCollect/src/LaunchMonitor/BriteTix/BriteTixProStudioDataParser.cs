/*
 * Turns a ProStudio shot message into a StrokeData in SI units. The string is deserialized with
 * XmlSerializer into TORBENIAShotData, and a message that fails to deserialize yields null instead
 * of an exception. Speeds follow the message's unit system, each distance follows its own unit
 * field, and the reported trajectory is remapped into BallTrajectoryPoint. No club trajectory is
 * produced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.Core.LaunchMonitor.BriteTix;
using TelnoRen.Services.Logging;
using UnitsNet;

namespace MelraLin.Collect.LaunchMonitor.BriteTix
{
    /// <summary>
    /// Converts a ProStudio TORBENIAShotData XML message into metric StrokeData.
    /// </summary>
    public class BriteTixProStudioDataParser
    {
        public StrokeData GetProStudioData(string message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            TORBENIAShotData shotData;
            try
            {
                shotData = XmlDeserializeFromString<TORBENIAShotData>(message);
            }
            catch (Exception ex)
            {
                // Any deserialization failure returns null, including a root element that is not
                // TORBENIAShotData. The client treats null as nothing to publish.
                return null;
            }

            // One flag drives both speeds: Metric means km/h and anything else means mph. For
            // example, 100 mph becomes 44.704 m/s and 160 km/h becomes about 44.44 m/s.
            var useClubkmh = shotData.CurrentUnitSystem == TORBENIAUnitSystem.Metric;
            var clubSpeed = useClubkmh
                ? Speed.FromKilometersPerHour(shotData.ClubheadSpeed).MetersPerSecond
                : Speed.FromMilesPerHour(shotData.ClubheadSpeed).MetersPerSecond;
            var ballSpeed = useClubkmh
                ? Speed.FromKilometersPerHour(shotData.BallSpeed).MetersPerSecond
                : Speed.FromMilesPerHour(shotData.BallSpeed).MetersPerSecond;
            // Arguments passed as default(double?) are not filled from the message and arrive as
            // null. The rest are copied from shotData without unit conversion, except the two
            // speeds.
            var launchData = new LaunchData(
                clubSpeed,
                ballSpeed,
                shotData.SmashFactor,
                default(double?),
                shotData.LaunchAngle,
                shotData.ClubFaceLoftAngle,
                shotData.ClubOpenClosedAngle,
                shotData.SpinRate,
                default(double?),
                shotData.SpinAxisAngle,
                shotData.ClubPathAngle,
                default(double?),
                default(double?),
                default(double?),
                default(double?),
                shotData.BackSpin,
                shotData.SideSpin,
                default(double?));

            // Each distance carries its own unit field, so carry, total and offline can arrive in
            // different units. A carry of 200 yards becomes 182.88 m.
            var carryDistance = GetProStudioDistance(shotData.TotalCarry, shotData.TotalCarryUnit);
            var totalDistance = GetProStudioDistance(shotData.TotalDistance, shotData.TotalDistanceUnit);
            var sideDistance = GetProStudioDistance(shotData.OffLine, shotData.OffLineUnit);

            // The offline distance is used as the side distance for both the flat-impact and the
            // total landing data.
            var landingDataFlatImpact = new LandingDataFlatImpact(true, shotData.TotalCarryTime, carryDistance,
                sideDistance,
                default(double),
                shotData.AngleOfDescent,
                default(double));
            var landingDataTotal = new LandingDataTotal(true, default(double), totalDistance, sideDistance, default(double),
                default(double),
                default(double));

            // Each point keeps its time, x is negated and z is passed ahead of y. This changes the
            // axis order and the sign of x between the message and BallTrajectoryPoint.
            List<BallTrajectoryPoint> trajectory = shotData.Trajectory.Select(p =>
            {
                var x = -p.x;
                var z = p.z;
                var y = p.y;

                return new BallTrajectoryPoint(p.t, x, z, y);
            }).ToList();

            return new StrokeData(launchData, null, landingDataFlatImpact, landingDataTotal, trajectory,
                new ClubTrajectoryPoint[0]);
        }

        /// <summary>
        /// Converts to meters and narrows to float. A unit outside the three cases is logged as an
        /// error and yields 0, so the shot is still returned with a zero distance.
        /// </summary>
        private static float GetProStudioDistance(double totalCarry, TORBENIADistanceUnit distanceUnit)
        {
            switch (distanceUnit)
            {
                case TORBENIADistanceUnit.Yard:
                    return (float)Length.FromYards(totalCarry).Meters;
                case TORBENIADistanceUnit.Feet:
                    return (float)Length.FromFeet(totalCarry).Meters;
                case TORBENIADistanceUnit.Meters:
                    return (float)totalCarry;
            }
            Log.Collect.Error("TORBENIADistanceUnit not implemented: " + distanceUnit);
            return 0;
        }

        private static T XmlDeserializeFromString<T>(string objectData)
        {
            // A new XmlSerializer is built on each call. The XML root must match T's mapping or
            // Deserialize throws, and GetProStudioData turns that into a null result.
            var serializer = new XmlSerializer(typeof(T));
            object result;

            using (TextReader reader = new StringReader(objectData))
            {
                result = serializer.Deserialize(reader);
            }

            return (T)result;
        }
    }
}
