/*
 * Adds IsMotionCaptureEnabled to VideoClip as a required column defaulting to 1, so every existing
 * clip reads as 1.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal sealed class MigrationStepTo79(NativeDB db) : MigrationSimpleStep(db, 78, Sql)
{
    private const string Sql = @"ALTER TABLE VideoClip ADD COLUMN IsMotionCaptureEnabled INTEGER  DEFAULT 1 NOT NULL;";
}
