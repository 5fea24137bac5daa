/*
 * Groups the results of one launch monitor capture: measurements, trajectories, impact time and
 * device type. It is a plain mutable holder with no behaviour of its own.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;

namespace TelnoRen.Model.Capture;

public sealed class LaunchMonitorCapturedData
{
    public StrokeConditions StrokeConditions { get; set; }

    public TimeSpan ImpactTime { get; set; }

    public LaunchData LaunchData { get; set; }

    public StrokeData StrokeData { get; set; }

    public IReadOnlyList<BallTrajectoryPoint> BallTrajectoryPoints;

    public IReadOnlyList<ClubTrajectoryPoint> ClubTrajectoryPoints;

    public LaunchMonitorTypeEnum DeviceType;
}
