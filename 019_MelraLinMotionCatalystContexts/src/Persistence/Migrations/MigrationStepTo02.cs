/*
 * Step from version 1 to 2 that adds a nullable INTEGER column ForcePlateType to table
 * ForcePlateData.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal sealed class MigrationStepTo02 : MigrationSimpleStep
{
    public MigrationStepTo02(NativeDB db)
        : base(db,
               1,
               "ALTER TABLE ForcePlateData ADD ForcePlateType INTEGER")
    {
    }
}
