/*
 * Adds a BallTrajectoryPoint table of X, Y, Z and time values, each linked to a LaunchMonitorData
 * row through LaunchMonitorDataID.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations
{
    /// <summary>
    /// Add Ball Trajectory Point to DB.
    /// Migration #23 - MotionCatalyst 0.5.8
    /// </summary>
    internal sealed class MigrationStepTo23 : MigrationSimpleStep
    {
        private const string SQL = @"
Create TABLE BallTrajectoryPoint (BallTrajectoryPointID integer not null, X decimal, Y decimal, Z decimal, Time decimal,
LaunchMonitorDataID integer, primary key(BallTrajectoryPointID));";


        public MigrationStepTo23(NativeDB db) : base(db, 22, SQL) { }
    }
}
