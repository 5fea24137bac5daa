/*
 * Step from version 5 to 6 that adds a nullable INTEGER column TakeTypeEnum to table Take.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal sealed class MigrationStepTo06 : MigrationSimpleStep
{
    public MigrationStepTo06(NativeDB db)
        : base(db,
               5,
               "ALTER TABLE Take ADD TakeTypeEnum INTEGER")
    {
    }
}
