/*
 * Holds one timestamped X, Y, Z sample as mutable doubles; the parameterless constructor leaves
 * all four at zero.
 */
namespace MelraLin.Collect.Core.LaunchMonitor;

public sealed class BallTrajectoryPoint
{
    public BallTrajectoryPoint() { }
    public BallTrajectoryPoint(double time, double x, double y, double z)
    {
        Time = time;
        X = x;
        Y = y;
        Z = z;
    }

    public double Time { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }
}
