/*
 * Converts an SDK flight point into a BallTrajectoryPoint, copying its time into t and its
 * location's x, y and z unchanged.
 */
using MelraLin.Collect.Core.LaunchMonitor;

namespace MelraLin.Collect.LaunchMonitor.SkyTrak
{
    public static class TFlightPointExtensionMethods
    {
        public static BallTrajectoryPoint ToBallTrajectoryPoint( this global::SkyTrak.FlightModel.TFlightPoint flightPoint ) => new BallTrajectoryPoint(
             t: flightPoint.time, 
             z: flightPoint.location.z, 
             y: flightPoint.location.y, 
             x: flightPoint.location.x );
    }
}
