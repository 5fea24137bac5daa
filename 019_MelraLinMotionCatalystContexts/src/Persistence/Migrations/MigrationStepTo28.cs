/*
 * Reshapes phase data in one fixed SQL script. AnalysisData is dropped, and its phase table is
 * renamed to Take_PhaseInfo. That table is then rebuilt through a temporary copy, so
 * AnalysisDataID becomes TakeID under a (TakeID, SwingPhase) primary key.
 */
using MotionCatalyst.Logging;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal sealed class MigrationStepTo28 : MigrationSimpleStep
{
    private const string SQL =
        "DROP TABLE AnalysisData;\r\n" +
        "ALTER TABLE AnalysisData_PhaseInfo RENAME TO Take_PhaseInfo;\r\n\r\n" +
        "ALTER TABLE Take_PhaseInfo RENAME TO Take_PhaseInfo_org;\r\n" +
        "CREATE TABLE Take_PhaseInfo (TakeID INTEGER not null,SwingPhase INTEGER not null, TimeInterval TEXT, primary key (TakeID, SwingPhase));\r\n" +
        "INSERT INTO Take_PhaseInfo(TakeID, SwingPhase, TimeInterval) SELECT AnalysisDataID, SwingPhase, TimeInterval FROM Take_PhaseInfo_org;\r\n" +
        "DROP TABLE Take_PhaseInfo_org;\r\n";

    public MigrationStepTo28(NativeDB db) : base(db, 27, SQL)
    {
    }
}
