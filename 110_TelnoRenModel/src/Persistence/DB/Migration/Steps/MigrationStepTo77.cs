/*
 * Adds a numeric UserWeightKg column to Student. Because no default is given, existing rows hold
 * NULL.
 */
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    internal sealed class MigrationStepTo77 : MigrationSimpleStep
    {
        private const string Sql = @"ALTER TABLE Student ADD COLUMN UserWeightKg NUMERIC;";

        public MigrationStepTo77(NativeDB db)
            : base(db, 76, Sql)
        {
        }
    }
}
