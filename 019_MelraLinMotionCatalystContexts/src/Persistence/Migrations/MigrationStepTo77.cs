/*
 * Adds a nullable UserWeightKg column to Student; existing rows get NULL.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal sealed class MigrationStepTo77(NativeDB db) : MigrationSimpleStep(db, 76, Sql)
{
    private const string Sql = @"ALTER TABLE Student ADD COLUMN UserWeightKg NUMERIC;";
}
