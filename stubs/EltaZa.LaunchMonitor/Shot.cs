// Stand-in for the EltaZa launch-monitor SDK: one measured shot and its ball flight points.
// Speeds are in mph, distances in yards, angles in degrees, spin in rpm; points in metres.
using System.Collections.Generic;

namespace EltaZa.LaunchMonitor
{
    public sealed class Shot
    {
        public string Id { get; set; }

        public double? ClubSpeed { get; set; }

        public double? BallSpeed { get; set; }

        public double? SmashFactor { get; set; }

        public double? VerticalLaunchAngle { get; set; }

        public double? HorizontalLaunchAngle { get; set; }

        public double? SpinRate { get; set; }

        public double? SpinAxis { get; set; }

        public double? AttackAngle { get; set; }

        public double? ClubPath { get; set; }

        public double? FaceAngle { get; set; }

        public double? CarryDistance { get; set; }

        public double? TotalDistance { get; set; }

        public double? Side { get; set; }

        public double? SideTotal { get; set; }
    }

    public sealed class PointCloud
    {
        public List<PointCloudPoint> Points { get; set; }
    }

    public sealed class PointCloudPoint
    {
        /// <summary>
        /// Time since the shot, in seconds.
        /// </summary>
        public double Offset { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }
    }
}
