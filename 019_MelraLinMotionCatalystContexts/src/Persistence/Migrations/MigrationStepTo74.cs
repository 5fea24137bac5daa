/*
 * Creates the ClubFitting table, keyed by TakeID so each take has at most one row, with Provider
 * and LastUpdate required and all measurements optional.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal sealed class MigrationStepTo74(NativeDB db) : MigrationSimpleStep(db, 73, Sql)
{
    private const string Sql = @"
        CREATE TABLE ClubFitting (
            TakeID INTEGER PRIMARY KEY,
            Provider INTEGER NOT NULL,
            Shaft TEXT,
            SwingSpeed REAL,
            LoadScore REAL,
            PeakLoadSpeed REAL,
            PeakLoadTiming INTEGER,
            VerticalForce REAL,
            PeakForce REAL,
            LastUpdate DATETIME NOT NULL
        );
";
}
