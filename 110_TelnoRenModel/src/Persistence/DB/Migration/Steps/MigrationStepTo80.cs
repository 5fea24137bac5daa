/*
 * Adds a nullable CcmAppliedDuringCapture column to VideoClip. Existing rows, and new rows that
 * omit it, hold NULL.
 */
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    internal sealed class MigrationStepTo80 : MigrationSimpleStep
    {
        private const string Sql = @"ALTER TABLE VideoClip ADD COLUMN CcmAppliedDuringCapture INTEGER DEFAULT NULL;";

        public MigrationStepTo80(NativeDB db)
            : base(db, 79, Sql)
        {
        }
    }
}
