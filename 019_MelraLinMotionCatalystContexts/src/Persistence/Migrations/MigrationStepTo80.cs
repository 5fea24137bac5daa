/*
 * Adds CcmAppliedDuringCapture to VideoClip; existing rows and rows inserted without it hold NULL.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal sealed class MigrationStepTo80(NativeDB db) : MigrationSimpleStep(db, 79, Sql)
{
    private const string Sql = @"ALTER TABLE VideoClip ADD COLUMN CcmAppliedDuringCapture INTEGER DEFAULT NULL;";
}
