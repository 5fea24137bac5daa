/*
 * Adds VideoRotation to ForceVectorCalibration; existing rows and rows inserted without it read 0.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal sealed class MigrationStepTo81(NativeDB db) : MigrationSimpleStep(db, 80, Sql)
{
    private const string Sql = @"ALTER TABLE ForceVectorCalibration ADD COLUMN VideoRotation INTEGER DEFAULT 0;";
}
