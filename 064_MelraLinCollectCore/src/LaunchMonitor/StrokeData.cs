/*
 * Mutable container for one stroke's launch data, three landing results, and the ball and club
 * trajectory point lists.
 */
namespace MelraLin.Collect.Core.LaunchMonitor;

public sealed class StrokeData
{
    /// <summary>
    /// Leaves every property at its default value, so the two trajectory list properties stay null
    /// until they are assigned.
    /// </summary>
    public StrokeData()
    {
    }

    /// <summary>
    /// Stores the given values as they are; the trajectory lists are kept as the same instances,
    /// not copied.
    /// </summary>
    public StrokeData(
        LaunchData launchData,
        LandingDataLastMeasured landingLastMeasured,
        LandingDataFlatImpact landingFlatImpact,
        LandingDataTotal landingTotal,
        IReadOnlyList<BallTrajectoryPoint> ballTrajectoryPoints,
        IReadOnlyList<ClubTrajectoryPoint> clubTrajectoryPoints)
    {
        LaunchData = launchData;
        LandingLastMeasured = landingLastMeasured;
        LandingFlatImpact = landingFlatImpact;
        LandingTotal = landingTotal;
        BallTrajectoryPoints = ballTrajectoryPoints;
        ClubTrajectoryPoints = clubTrajectoryPoints;
    }

    public LaunchData LaunchData { get; set; }

    public LandingDataLastMeasured LandingLastMeasured { get; set; }
    public LandingDataFlatImpact LandingFlatImpact { get; set; }
    public LandingDataTotal LandingTotal { get; set; }
    public IReadOnlyList<BallTrajectoryPoint> BallTrajectoryPoints { get; set; }
    public IReadOnlyList<ClubTrajectoryPoint> ClubTrajectoryPoints { get; set; }
}
