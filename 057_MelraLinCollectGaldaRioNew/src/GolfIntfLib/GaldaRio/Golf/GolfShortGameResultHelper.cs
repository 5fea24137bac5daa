/*
 * Converts a native golf short-game result record into the managed GolfShortGameResult and renders
 * a managed result as multi-line text. GolfShortGameResultFromNative allocates a new managed
 * object, decodes the two byte-array strings, copies every scalar field with a cast and copies
 * fixed-size arrays element by element. GolfShortGameResultToString reads that object back in the
 * same field order and prints only the array entries that the stored counts select. The two
 * methods share no state, and the text method relies on the array sizes the converter allocates.
 */
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Golf;
using System;
using System.Text;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Golf
{
    /// <summary>
    /// Stateless helpers, so both methods can be called from any thread on separate objects without
    /// setup.
    /// </summary>
    public static class GolfShortGameResultHelper
    {
        /// <summary>
        /// Always creates a fresh managed object through the out parameter, so nothing from an
        /// earlier result carries over; the native arrays must hold at least 8 bounce entries and
        /// 1000 entries per profile and trajectory series, or indexing throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static void GolfShortGameResultFromNative(NativeGolfShortGameResult native, out GolfShortGameResult managed)
        {
            managed = new GolfShortGameResult();
            // The second argument is false, so invalid UTF-8 bytes decode to replacement
            // characters instead of throwing.
            var encoding = new UTF8Encoding(true, false);

            // Copy string (byte arrays must be decoded and trimmed of null terminator)
            managed.Guid = encoding.GetString(native.Guid).Trim('\0');
            // Trim only strips zero characters at either end; text after an embedded zero that is
            // followed by non-zero bytes stays in the string.
            managed.TriggerDateTime = encoding.GetString(native.TriggerDateTime).Trim('\0');

            // Copy simple fields
            managed.SensorModel = native.SensorModel;
            managed.T0EpochTimeS = (UInt64)native.T0EpochTimeS;
            managed.TriggerEpochTimeS = (UInt64)native.TriggerEpochTimeS;

            managed.LaunchSpeedAvailable = (Boolean)native.LaunchSpeedAvailable;
            managed.LaunchSpeed = (Single)native.LaunchSpeed;

            managed.RollSpeedAvailable = (Boolean)native.RollSpeedAvailable;
            managed.RollSpeed = (Single)native.RollSpeed;

            managed.RollDistanceAvailable = (Boolean)native.RollDistanceAvailable;
            managed.RollDistance = (Single)native.RollDistance;

            managed.SkidDistanceAvailable = (Boolean)native.SkidDistanceAvailable;
            managed.SkidDistance = (Single)native.SkidDistance;

            managed.TotalDistanceAvailable = (Boolean)native.TotalDistanceAvailable;
            managed.TotalDistance = (Single)native.TotalDistance;

            managed.RollRetardationAvailable = (Boolean)native.RollRetardationAvailable;
            managed.RollRetardation = (Single)native.RollRetardation;

            managed.SkidRetardationAvailable = (Boolean)native.SkidRetardationAvailable;
            managed.SkidRetardation = (Single)native.SkidRetardation;

            managed.LaunchAzimDegAvailable = (Boolean)native.LaunchAzimDegAvailable;
            managed.LaunchAzimDeg = (Single)native.LaunchAzimDeg;

            managed.BounceCount = (Int32)native.BounceCount;
            // All 8 slots are copied whatever BounceCount says, so entries past the count hold
            // whatever the native buffer contained.
            managed.BounceDistances = new Single[8];
            for (Int32 i = 0; i < 8; i++)
            {
                managed.BounceDistances[i] = (Single)native.BounceDistances[i];
            }

            managed.StimpDistanceAvailable = (Boolean)native.StimpDistanceAvailable;
            managed.StimpDistance = (Single)native.StimpDistance;

            managed.ClubHeadSpeedAvailable = (Boolean)native.ClubHeadSpeedAvailable;
            managed.ClubHeadSpeed = (Single)native.ClubHeadSpeed;

            managed.SmashAvailable = (Boolean)native.SmashAvailable;
            managed.Smash = (Single)native.Smash;

            // The count is stored as given and is not used to size or limit the copy below;
            // readers must apply it themselves.
            managed.NumBallSpeedProfilePoints = (Int32)native.NumBallSpeedProfilePoints;
            managed.BallSpeedProfileTime = new Single[1000];
            managed.BallSpeedProfileDist = new Single[1000];
            managed.BallSpeedProfileVel = new Single[1000];

            managed.NumBallTrajectoryPoints = (Int32)native.NumBallTrajectoryPoints;
            managed.BallTrajectoryT = new Single[1000];
            managed.BallTrajectoryX = new Single[1000];
            managed.BallTrajectoryY = new Single[1000];
            managed.BallTrajectoryZ = new Single[1000];

            // Copies all 1000 entries of all seven series in one pass, so managed arrays always
            // have length 1000 even when, say, NumBallTrajectoryPoints is 12.
            for (Int32 i = 0; i < 1000; i++)
            {
                managed.BallSpeedProfileTime[i] = (Single)native.BallSpeedProfileTime[i];
                managed.BallSpeedProfileDist[i] = (Single)native.BallSpeedProfileDist[i];
                managed.BallSpeedProfileVel[i] = (Single)native.BallSpeedProfileVel[i];

                managed.BallTrajectoryT[i] = (Single)native.BallTrajectoryT[i];
                managed.BallTrajectoryX[i] = (Single)native.BallTrajectoryX[i];
                managed.BallTrajectoryY[i] = (Single)native.BallTrajectoryY[i];
                managed.BallTrajectoryZ[i] = (Single)native.BallTrajectoryZ[i];
            }

            managed.FusionResult = (Boolean)native.FusionResult;
            managed.CameraCentricResult = (Boolean)native.CameraCentricResult;
        }

        /// <summary>
        /// Emits one "Name: value" line per field in declaration order, formatting floats with "N6"
        /// (grouped, six decimals, current culture, so 1234.5 prints as 1,234.500000 under en-US)
        /// and booleans as True or False.
        /// </summary>
        public static String GolfShortGameResultToString(GolfShortGameResult golfShortGameResult)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("Guid: " + golfShortGameResult.Guid);
            stringBuilder.AppendLine("TriggerDateTime: " + golfShortGameResult.TriggerDateTime);
            stringBuilder.AppendLine("SensorModel: " + golfShortGameResult.SensorModel.ToString());
            stringBuilder.AppendLine("T0EpochTime_s: " + golfShortGameResult.T0EpochTimeS.ToString());
            stringBuilder.AppendLine("TriggerEpochTime_s: " + golfShortGameResult.TriggerEpochTimeS.ToString());
            stringBuilder.AppendLine("LaunchSpeedAvailable: " + golfShortGameResult.LaunchSpeedAvailable.ToString());
            stringBuilder.AppendLine("LaunchSpeed: " + golfShortGameResult.LaunchSpeed.ToString("N6"));
            stringBuilder.AppendLine("RollSpeedAvailable: " + golfShortGameResult.RollSpeedAvailable.ToString());
            stringBuilder.AppendLine("RollSpeed: " + golfShortGameResult.RollSpeed.ToString("N6"));
            stringBuilder.AppendLine("RollDistanceAvailable: " + golfShortGameResult.RollDistanceAvailable.ToString());
            stringBuilder.AppendLine("RollDistance: " + golfShortGameResult.RollDistance.ToString("N6"));
            stringBuilder.AppendLine("SkidDistanceAvailable: " + golfShortGameResult.SkidDistanceAvailable.ToString());
            stringBuilder.AppendLine("SkidDistance: " + golfShortGameResult.SkidDistance.ToString("N6"));
            stringBuilder.AppendLine("TotalDistanceAvailable: " + golfShortGameResult.TotalDistanceAvailable.ToString());
            stringBuilder.AppendLine("TotalDistance: " + golfShortGameResult.TotalDistance.ToString("N6"));
            stringBuilder.AppendLine("RollRetardationAvailable: " + golfShortGameResult.RollRetardationAvailable.ToString());
            stringBuilder.AppendLine("RollRetardation: " + golfShortGameResult.RollRetardation.ToString("N6"));
            stringBuilder.AppendLine("SkidRetardationAvailable: " + golfShortGameResult.SkidRetardationAvailable.ToString());
            stringBuilder.AppendLine("SkidRetardation: " + golfShortGameResult.SkidRetardation.ToString("N6"));
            stringBuilder.AppendLine("LaunchAzimDegAvailable: " + golfShortGameResult.LaunchAzimDegAvailable.ToString());
            stringBuilder.AppendLine("LaunchAzimDeg: " + golfShortGameResult.LaunchAzimDeg.ToString("N6"));
            stringBuilder.AppendLine("BounceCount: " + golfShortGameResult.BounceCount.ToString());
            // Prints BounceCount lines; this assumes the count is at most 8, the length the
            // converter gives the array, since a larger count throws on the ninth index, while
            // zero or negative prints none.
            for (Int32 i = 0; i < golfShortGameResult.BounceCount; i++)
            {
                stringBuilder.AppendLine("BounceDistances[" + i.ToString() + "]: " + golfShortGameResult.BounceDistances[i].ToString("N6"));
            }
            stringBuilder.AppendLine("StimpDistanceAvailable: " + golfShortGameResult.StimpDistanceAvailable.ToString());
            stringBuilder.AppendLine("StimpDistance: " + golfShortGameResult.StimpDistance.ToString("N6"));
            stringBuilder.AppendLine("ClubHeadSpeedAvailable: " + golfShortGameResult.ClubHeadSpeedAvailable.ToString());
            stringBuilder.AppendLine("ClubHeadSpeed: " + golfShortGameResult.ClubHeadSpeed.ToString("N6"));
            stringBuilder.AppendLine("SmashAvailable: " + golfShortGameResult.SmashAvailable.ToString());
            stringBuilder.AppendLine("Smash: " + golfShortGameResult.Smash.ToString("N6"));
            stringBuilder.AppendLine("NumBallSpeedProfilePoints: " + golfShortGameResult.NumBallSpeedProfilePoints.ToString());
            // The loop runs only while the count is below 1000, so a count of 1000 or more prints
            // the count line but no points; with a count of 3 it prints indices 0 to 2, each line
            // holding time, dist and vel separated by double tabs.
            for (Int32 i = 0; (i < golfShortGameResult.NumBallSpeedProfilePoints) && (golfShortGameResult.NumBallSpeedProfilePoints < 1000); i++)
            {
                stringBuilder.AppendLine("BallSpeedProfile_time[" + i.ToString() + "] " + golfShortGameResult.BallSpeedProfileTime[i].ToString("N6")
                                        + "\t\t dist: " + golfShortGameResult.BallSpeedProfileDist[i].ToString("N6")
                                        + "\t\t vel: " + golfShortGameResult.BallSpeedProfileVel[i].ToString("N6"));
            }
            stringBuilder.AppendLine("NumBallTrajectoryPoints: " + golfShortGameResult.NumBallTrajectoryPoints.ToString());
            // Same bound as the speed profile: counts of 1000 or more print no trajectory points,
            // and each printed line joins t, x, y and z for one index.
            for (Int32 i = 0; (i < golfShortGameResult.NumBallTrajectoryPoints) && (golfShortGameResult.NumBallTrajectoryPoints < 1000); i++)
            {
                stringBuilder.AppendLine("BallTrajectory_t[" + i.ToString() + "] " + golfShortGameResult.BallTrajectoryT[i].ToString("N6")
                                        + "\t\t x: " + golfShortGameResult.BallTrajectoryX[i].ToString("N6")
                                        + "\t\t y: " + golfShortGameResult.BallTrajectoryY[i].ToString("N6")
                                        + "\t\t z: " + golfShortGameResult.BallTrajectoryZ[i].ToString("N6"));
            }
            stringBuilder.AppendLine("FusionResult: " + golfShortGameResult.FusionResult.ToString());
            stringBuilder.AppendLine("CameraCentricResult: " + golfShortGameResult.CameraCentricResult.ToString());
            // The result ends with a line break because every field, including the last, is added
            // with AppendLine.
            return stringBuilder.ToString();
        }
    }
}
