using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors;

namespace TelnoRen.Model.Interfaces.Wrappers;

/// <summary>
/// The launch-monitor data for one take, materialised eagerly from disk: the metadata
/// row and both trajectories as typed value-object streams. Lives alongside the force
/// and pressure traces in <see cref="TakeData"/> so the caller has a single load point;
/// the domain aggregate holds no in-memory collections.
/// </summary>
public sealed class InMemoryLaunchMonitorData(
    LaunchMonitorData entity,
    IReadOnlyList<BallTrajectoryPoint> ballTrajectory,
    IReadOnlyList<ClubTrajectoryPoint> clubTrajectory)
{
    /// <summary>
    /// Null constructor arguments throw ArgumentNullException, but the public setters repeat no
    /// null check, so a later assignment can still store null.
    /// </summary>
    public IReadOnlyList<BallTrajectoryPoint> BallTrajectory { get; set; } =
        ballTrajectory ?? throw new ArgumentNullException(nameof(ballTrajectory));

    /// <summary>
    /// Ball and club trajectories are independent lists; nothing here ties their lengths or
    /// ordering to each other or to Entity.
    /// </summary>
    public IReadOnlyList<ClubTrajectoryPoint> ClubTrajectory { get; set; } =
        clubTrajectory ?? throw new ArgumentNullException(nameof(clubTrajectory));

    /// <summary>
    /// The domain record carrying the launch metadata; the trajectories above are
    /// kept as a separate field rather than mutating this entity to avoid the
    /// aggregate's ownership of either collection.
    /// </summary>
    public LaunchMonitorData Entity { get; set; } =
        entity ?? throw new ArgumentNullException(nameof(entity));
}
