/*
 * Turns a launch monitor's sampled club trajectory into time-stamped series of position, velocity,
 * acceleration, jerk and sensed speed. Create first merges samples that share a timestamp. It then
 * fits natural cubic splines through each coordinate against time and gets velocity from
 * InterpolationHelper.Differentiate3D. Splines fitted through the velocity components,
 * differentiated the same way, give the acceleration and jerk series. Every 3D series is filled by
 * index from the merged point list, so entry i of each shares one time. A failure inside Create
 * yields an empty view rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Interpolation;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Math;
using TelnoRen.Utilities.Sampling;

namespace TelnoRen.Model.DataComputation.DataViews
{
    /// <summary>
    /// Names the Vector3 form of TimeSample so the 3D series of the view share one type.
    /// </summary>
    public class Vector3Sample : TimeSample<Vector3>
    {
        public Vector3Sample(TimeSpan time, Vector3 data) : base(time, data){}
    }

    public class LaunchMonitorView
    {
        /// <summary>
        /// Every list starts empty, so CreateEmpty and the error path of Create give a view whose
        /// series are never null.
        /// </summary>
        private LaunchMonitorView()
        {
            SensedClubHeadPosition = new List<Vector3Sample>();
            ClubHeadVelocity = new List<Vector3Sample>();
            ClubHeadAcceleration = new List<Vector3Sample>();
            AccelerationOfSensedClubHeadVelocity = new List<TimeSample<double>>();
            ClubHeadJerk = new List<Vector3Sample>();
            
            SensedClubHeadVelocity = new List<TimeSample<double>>();
        }

        public List<Vector3Sample> SensedClubHeadPosition { get; private set; }
        public List<Vector3Sample> ClubHeadVelocity { get; private set; }
        public List<Vector3Sample> ClubHeadAcceleration { get; private set; }
        public List<Vector3Sample> ClubHeadJerk { get; private set; }
        public List<TimeSample<double>> AccelerationOfSensedClubHeadVelocity { get; private set; }
        public List<TimeSample<double>> SensedClubHeadVelocity { get; private set; }

        public static LaunchMonitorView CreateEmpty()
        {
            return new LaunchMonitorView();
        }

        /// <summary>
        /// Gets a data bundle that represents the data in the view returns null if there is no represention
        /// i.e. the view has no data
        /// </summary>
        /// <param name="lmData"> </param>
        /// <param name="isLinks"> </param>
        /// <returns></returns>
        public static LaunchMonitorView Create(ILaunchMonitorData lmData, bool isLinks)
        {
            try
            {
                // A null lmData or StrokeData throws here and ends in the catch, while a null or
                // empty point list returns null instead of an empty view.
                IList<IClubTrajectoryPoint> points = lmData.StrokeData.ClubTrajectoryPoints;
                if (points == null || points.Count == 0)
                    return null;

                // Merge samples with identical timestamps (sensor bug)
                AverageDuplicateTimestamps(points);

                // Taken after the merge, so each time appears once; a natural cubic spline needs
                // distinct sample times. The merge edits the list in place, so points and
                // timeVector keep the same length and order.
                var timeVector = GetTimeVector(points);

                // Each coordinate gets its own spline over the same times, so the three can be
                // evaluated and differentiated together at every sample time.
                var xSpline = CubicSpline.InterpolateNatural(timeVector, GetX(points));
                var ySpline = CubicSpline.InterpolateNatural(timeVector, GetY(points));
                var zSpline = CubicSpline.InterpolateNatural(timeVector, GetZ(points));

                IList<Vector3> results;
                IList<Vector3> secondDerivativeVec;

                // The first output is stored as the velocity series, read by index against
                // timeVector.
                InterpolationHelper.Differentiate3D(xSpline, ySpline, zSpline, timeVector, out results, out secondDerivativeVec);

                // Velocity components are fitted again on the same times, so differentiating these
                // splines gives the acceleration series (first output) and the jerk series (second
                // output).
                var xVelSpline = CubicSpline.InterpolateNatural(timeVector, GetVelX(results));
                var yVelSpline = CubicSpline.InterpolateNatural(timeVector, GetVelY(results));
                var zVelSpline = CubicSpline.InterpolateNatural(timeVector, GetVelZ(results));

                IList<Vector3> inversedResult1;
                IList<Vector3> accelerationResult1;
                InterpolationHelper.Differentiate3D(xVelSpline, yVelSpline, zVelSpline, timeVector, out accelerationResult1, out inversedResult1);


                var view = new LaunchMonitorView();


                // All arrays were built from timeVector, so one index picks matching entries. For
                // example, with times 0.0, 0.1, 0.2, entry 1 of every series belongs to 0.1 s.
                for (int i = 0; i < timeVector.Count; i++)
                {
                    var time = TimeSpan.FromSeconds(timeVector[i]);
                    var p = points[i];

                    view.SensedClubHeadPosition.Add(new Vector3Sample(time, new Vector3(p.X, p.Y, p.Z)));
                    view.ClubHeadVelocity.Add(new Vector3Sample(time, results[i]));
                    view.ClubHeadAcceleration.Add(new Vector3Sample(time, accelerationResult1[ i ]));
                    view.ClubHeadJerk.Add(new Vector3Sample(time, inversedResult1[i ]));
                    
                }

                // The speed spline below pairs these speeds with timeVector by position, so this
                // list has to hold as many points, in the same order, as the merged point list.
                foreach(var p in lmData.StrokeData.ClubTrajectoryPoints)
                {
                    var time = TimeSpan.FromSeconds(p.Time);
                    view.SensedClubHeadVelocity.Add(
	                    new TimeSample<double>(time, p.Speed));
                }

                var accelerationSpeeds = view.SensedClubHeadVelocity.Select(s => s.Data).ToList();

                double speeds;
                double accels;

                var tttt = MathNet.Numerics.Interpolation.CubicSpline.InterpolateNatural(timeVector, accelerationSpeeds);
                foreach (TimeSample<double> d in view.SensedClubHeadVelocity)
                {
                    // The first out value, the spline's value at the sample time, is what gets
                    // stored in the series.
                    tttt.Differentiate(d.Time.TotalSeconds, out speeds, out accels);
                    var acc = new TimeSample<double>( d.Time, speeds );
                    view.AccelerationOfSensedClubHeadVelocity.Add( acc );
                }

                return view;
            }
            catch (Exception ex)
            {
                // Any exception is logged at debug level and turned into an empty view, so callers
                // get null only when there were no points.
                Log.Model.Debug("Error creating LaunchMonitorView. " + ex);
                return CreateEmpty();
            }
        }

        private static List<double> GetVelLengths(IList<Vector3> velocity)
        {
            return velocity.Select(v => v.Length()).ToList();
        }

        private static List<double> GetVelZ(IList<Vector3> velocity)
        {
            return velocity.Select(v => v.Z).ToList();
        }

        private static List<double> GetVelY(IList<Vector3> velocity)
        {
            return velocity.Select(v => v.Y).ToList();
        }

        private static List<double> GetVelX(IList<Vector3> velocity)
        {
            return velocity.Select(v => v.X).ToList();
        }

        /// <summary>
        /// These projections keep the input order, which the splines rely on to pair each value
        /// with its time.
        /// </summary>
        private static List<double> GetZ(IList<IClubTrajectoryPoint> points)
        {
            return points.Select(point => point.Z).ToList();
        }

        private static List<double> GetY(IList<IClubTrajectoryPoint> points)
        {
            return points.Select(point => point.Y).ToList();
        }

        private static List<double> GetX(IList<IClubTrajectoryPoint> points)
        {
            return points.Select(point => point.X).ToList();
        }

        private static List<double> GetTimeVector(IList<IClubTrajectoryPoint> points)
        {
            return points.Select(point => point.Time).ToList();
        }

        private static void SmoothData(IList<IClubTrajectoryPoint> points)
        {
        }

        /// <summary>
        /// Collapses each run of equal times into its first point, which is overwritten in place
        /// with the mean of every field. For example, times 0.0, 0.1, 0.1, 0.2: at i = 1 the run
        /// reaches index 2, so count is 2, point 1 gets the mean of both points (time stays 0.1),
        /// and point 2 is removed, leaving 0.0, 0.1, 0.2.
        /// </summary>
        private static void AverageDuplicateTimestamps(IList<IClubTrajectoryPoint> points)
        {
            for (int i = 0; i < points.Count; i++)
            {
                IClubTrajectoryPoint point = points[i];
                // Returns -1 when no later point has a greater time, so a run of equal times at
                // the end of the list then reaches to the last point.
                int lastIndexWithTime = GetLastIndexWithTime(points, i, point.Time);
                if (lastIndexWithTime == -1)
                    lastIndexWithTime = points.Count - 1;

                // A result equal to i means the next point already has a later time, so there is
                // nothing to merge.
                if (lastIndexWithTime > i)
                {
                    int from = i;
                    int to = lastIndexWithTime;

                    // averagePoint refers to the same object as points[i], so the sums and
                    // divisions below change the point held in the list.
                    var averagePoint = point;
                    var count = to - from + 1;
                    for (int j = from + 1; j <= to; j++)
                    {
                        IClubTrajectoryPoint inner = points[j];
                        averagePoint.X += inner.X;
                        averagePoint.Y += inner.Y;
                        averagePoint.Z += inner.Z;
                        averagePoint.Time += inner.Time;
                        averagePoint.Offset += inner.Offset;
                        averagePoint.Speed += inner.Speed;
                    }

                    averagePoint.X /= count;
                    averagePoint.Y /= count;
                    averagePoint.Z /= count;
                    averagePoint.Time /= count;
                    averagePoint.Offset /= count;
                    averagePoint.Speed /= count;

                    // Removing from the highest index down keeps the lower indices of the run
                    // valid while the list shrinks.
                    for (int j = to; j > from; j--)
                    {
                        points.RemoveAt(j);
                    }
                }
            }
        }

        private static void SpreadSamplesWithIdenticalTimestamp(IList<IClubTrajectoryPoint> points)
        {
            for (int i = 0; i < points.Count; i++)
            {
                IClubTrajectoryPoint point = points[i];
                int lastIndexWithTime = GetLastIndexWithTime(points, i, point.Time);

                if (lastIndexWithTime != -1)
                {
                    int from = i;
                    int to = lastIndexWithTime;

                    int fromOfHistory = System.Math.Max(0, from - 1);
                    int toOfFuture = System.Math.Min(points.Count - 1, to + 1);

                    double lowerBound = points[fromOfHistory].Time;
                    double upperBound = points[toOfFuture].Time;

                    for (int j = from; j <= to; j++)
                    {
                        points[j].Time = MathUtils.Lerp(j, fromOfHistory, toOfFuture, lowerBound, upperBound);
                    }
                }
            }
        }

        /// <summary>
        /// Scans from startIndex for the first point with a greater time and returns the index
        /// before it. The start point never exceeds its own time, so any result other than -1 is at
        /// least startIndex.
        /// </summary>
        private static int GetLastIndexWithTime(IList<IClubTrajectoryPoint> points, int startIndex, double time)
        {
            for (int i = startIndex; i < points.Count; i++)
            {
                IClubTrajectoryPoint point = points[i];
                if (point.Time > time)
                {
                    return i - 1;
                }
            }
            return -1;
        }
    }
}
