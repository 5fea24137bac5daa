using MelraLin.Collect.Core.LaunchMonitor;
using SkyTrak.FlightModel;

namespace MelraLin.Collect.SkyTrak;

public static class TFlightPointExtensionMethods
{
    /// <summary>
    /// Flight model x and y are swapped on output, and its z becomes the height (Y).
    /// </summary>
    public static BallTrajectoryPoint ToBallTrajectoryPoint(this TFlightPoint flightPoint) =>
        new(time: flightPoint.time,
            y: flightPoint.location.z,
            x: flightPoint.location.y,
            z: flightPoint.location.x
        );
}
