// Stand-in for the SkyTrak SDK flight model (SkyTrak.FlightModel): the ball flight manager and the
// trajectory it returns. The model lives in the vendor's library, which is not present, so the
// stand-in keeps the club values at zero and returns an empty trajectory.
using System.Collections.Generic;

namespace SkyTrak.FlightModel
{
    public struct TFlightVector
    {
        public double x;
        public double y;
        public double z;
    }

    public struct TFlightPoint
    {
        public double time;
        public TFlightVector location;
    }

    public class FlightTrajectory
    {
        public List<TFlightPoint> Points { get; set; } = new List<TFlightPoint>();

        /// <summary>Index of the first point at which the ball touches the ground.</summary>
        public int FirstBounceFrame { get; set; }
    }

    public class CBallFlightManager
    {
        private static readonly CBallFlightManager Instance = new CBallFlightManager();

        public static CBallFlightManager GetInstance() => Instance;

        public double ClubAngleOfAttack { get; private set; }
        public double ClubAngleOfFace { get; private set; }
        public double ClubAngleOfPath { get; private set; }
        public double ClubEffectiveLoft { get; private set; }
        public double ClubSpeedMPH { get; private set; }
        public double DescentAngle { get; private set; }

        public void CalculateCollision(double targetSpeedMph, double launchAngleDegrees, double horizOffsetDegrees, double backspinRPM, double sidespinRPM)
        {
        }

        public FlightTrajectory CalculateFlightTrajectory(double speedMph, double launchAngleDegrees, double backspinRPM, double sidespinRPM,
            double horizOffsetDegrees, bool isLeftHanded, object? conditions = null) => new FlightTrajectory();
    }
}
