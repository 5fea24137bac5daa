/*
 * Replaces ClubFitting with ShaftFitting, still one row per TakeID.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal sealed class MigrationStepTo78(NativeDB db) : MigrationSimpleStep(db, 77, Sql)
{
    /// <summary>
    /// ClubFitting is dropped together with all its rows and none are copied into ShaftFitting, so
    /// earlier fitting data is gone after this step; the new table keeps the same key, Provider and
    /// LastUpdate rules.
    /// </summary>
    private const string Sql = @"
        DROP TABLE ClubFitting;

        CREATE TABLE ShaftFitting (
            TakeID INTEGER PRIMARY KEY,
            Provider INTEGER NOT NULL,
            Shaft TEXT,
            StaticMass REAL,              -- SM in Newtons
            LateralSpeed REAL,            -- LS in cm/s
            PeakLateralSpeed REAL,        -- PLS in cm/s
            PeakLateralTime REAL,         -- PLT in milliseconds
            VerticalForce REAL,           -- VF as a decimal (e.g., 1.5 or 0.90)
            PeakForce REAL,               -- PF in Newtons
            LastUpdate DATETIME NOT NULL
        );";
}
