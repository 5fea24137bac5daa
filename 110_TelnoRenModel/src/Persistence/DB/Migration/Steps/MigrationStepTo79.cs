/*
 * Adds a required IsMotionCaptureEnabled flag to VideoClip. The default of 1 fills existing rows,
 * which SQLite requires when adding a NOT NULL column.
 */
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    internal sealed class MigrationStepTo79 : MigrationSimpleStep
    {
        private const string Sql = @"ALTER TABLE VideoClip ADD COLUMN IsMotionCaptureEnabled INTEGER  DEFAULT 1 NOT NULL;";

        public MigrationStepTo79(NativeDB db)
            : base(db, 78, Sql)
        {
        }
    }
}
