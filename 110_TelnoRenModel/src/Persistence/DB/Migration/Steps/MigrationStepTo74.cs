/*
 * Creates the ClubFitting table, passing 73 with the script to the base step.
 */
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    internal sealed class MigrationStepTo74 : MigrationSimpleStep
    {
        /// <summary>
        /// TakeID is the primary key, so each take has at most one fitting row. Provider and
        /// LastUpdate must be present.
        /// </summary>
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

        public MigrationStepTo74(NativeDB db)
            : base(db, 73, Sql)
        {
        }
    }
}
