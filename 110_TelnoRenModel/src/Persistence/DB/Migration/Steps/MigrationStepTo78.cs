/*
 * Replaces ClubFitting with a new ShaftFitting table. The drop discards every existing ClubFitting
 * row, since no data is copied across.
 */
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    internal sealed class MigrationStepTo78 : MigrationSimpleStep
    {
        /// <summary>
        /// Each take has at most one row, through the TakeID primary key, and Provider and
        /// LastUpdate must be present. Units for the measurements are given in the column comments.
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

        public MigrationStepTo78(NativeDB db)
            : base(db, 77, Sql)
        {
        }
    }
}
