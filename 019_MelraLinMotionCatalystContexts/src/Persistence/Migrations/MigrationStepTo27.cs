/*
 * Adds a ClubTrajectoryPoint table, linked through LaunchMonitorDataID, and seven numeric
 * launch-data columns to StrokeData, all in one script.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations
{
    /// <summary>
    /// Add ClubTrajectoryPoint and some new LaunchMonitor fields.
    /// Migration #27 - MotionCatalyst 0.6.2
    /// </summary>
    internal sealed class MigrationStepTo27 : MigrationSimpleStep
    {
        /// <summary>
        /// Y is declared decimal while the other columns are numeric; SQLite gives both
        /// declarations NUMERIC affinity, so they store values the same way.
        /// </summary>
        private const string SQL = @"Create TABLE ClubTrajectoryPoint (ClubTrajectoryPointID integer not null, X numeric,
Y decimal, Z numeric, Time numeric, Speed numeric, Offset numeric,
LaunchMonitorDataID integer, primary key(ClubTrajectoryPointID));

ALTER TABLE StrokeData ADD LaunchDataClubStrikeDirection numeric;
ALTER TABLE StrokeData ADD LaunchDataClubStrikeDirectionVertical numeric;
ALTER TABLE StrokeData ADD LaunchDataDCOR numeric;
ALTER TABLE StrokeData ADD LaunchDataBackspinMagnitude numeric;
ALTER TABLE StrokeData ADD LaunchDataSidespinMagnitude numeric;
ALTER TABLE StrokeData ADD LaunchDataSidespinMod numeric;
ALTER TABLE StrokeData ADD LaunchDataImpactElevation numeric;";

        public MigrationStepTo27(NativeDB db) : base(db, 26, SQL) { }
    }
}
