/*
 * Holds a timestamped X, Y, Z sample with a speed and an offset, all mutable doubles that are zero
 * by default.
 */
namespace MelraLin.Collect.Core.LaunchMonitor;

public sealed class ClubTrajectoryPoint
{
    public ClubTrajectoryPoint() { }
    /// <summary>
    /// Positional callers must pass speed first and offset last, which is not the property order.
    /// </summary>
    public ClubTrajectoryPoint(double speed, double time, double x, double y, double z, double offset)
    {
        Speed = speed;
        Time = time;
        X = x;
        Y = y;
        Z = z;
        Offset = offset;
    }

    public double Offset { get; set; }
    public double Speed { get; set; }
    public double Time { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }
}
