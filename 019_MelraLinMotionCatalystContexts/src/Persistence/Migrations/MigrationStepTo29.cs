/*
 * Rebuilds the ClubTrajectoryPoint and BallTrajectoryPoint tables with one fixed SQL script. Each
 * rebuild creates temp_table with the wanted columns and primary key, copies the listed columns
 * over, drops the old table and renames the copy.
 */
using JetBrains.Annotations;

using MotionCatalyst.Logging;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

[UsedImplicitly]
internal sealed class MigrationStepTo29 : MigrationSimpleStep
{
    /// <summary>
    /// Both rebuilds reuse the name temp_table, so the first rename must run before the second
    /// CREATE, or that CREATE would hit an existing table.
    /// </summary>
    private const string SQL =
        "\r\nCREATE TABLE temp_table (ClubTrajectoryPointID integer not null, X numeric,\r\n" +
        "Y numeric, Z numeric, Time numeric, Speed numeric, Offset numeric,\r\n" +
        "LaunchMonitorDataID integer, primary key(ClubTrajectoryPointID));\r\n\r\n" +
        "INSERT INTO temp_table SELECT ClubTrajectoryPointID, X, Y, Z, Time, Speed, Offset, LaunchMonitorDataID FROM ClubTrajectoryPoint;\r\n" +
        "DROP TABLE ClubTrajectoryPoint;\r\n" +
        "ALTER TABLE temp_table RENAME TO ClubTrajectoryPoint;\r\n\r\n\r\n" +
        "CREATE TABLE temp_table (BallTrajectoryPointID integer not null, X numeric, Y numeric, Z numeric, Time numeric,\r\n" +
        "LaunchMonitorDataID integer, primary key(BallTrajectoryPointID));\r\n\r\n" +
        "INSERT INTO temp_table SELECT BallTrajectoryPointID, X, Y, Z, Time, LaunchMonitorDataID FROM BallTrajectoryPoint;\r\n" +
        "DROP TABLE BallTrajectoryPoint;\r\n" +
        "ALTER TABLE temp_table RENAME TO BallTrajectoryPoint;\r\n";

    public MigrationStepTo29(NativeDB db) : base(db, 28, SQL)
    {
    }
}
