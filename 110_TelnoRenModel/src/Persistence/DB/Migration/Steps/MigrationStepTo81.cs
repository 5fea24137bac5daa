/*
 * Adds VideoRotation to ForceVectorCalibration. Existing rows take the default of 0, although the
 * column itself still allows NULL.
 */
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    internal sealed class MigrationStepTo81 : MigrationSimpleStep
    {
        private const string Sql = @"ALTER TABLE ForceVectorCalibration ADD COLUMN VideoRotation INTEGER DEFAULT 0;";

        public MigrationStepTo81(NativeDB db)
            : base(db, 80, Sql)
        {
        }
    }
}
