/*
 * Step from version 6 to 7 that adds a nullable INTEGER column DeviceTypeEnum to table
 * LaunchMonitorData.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal sealed class MigrationStepTo07 : MigrationSimpleStep
{
    public MigrationStepTo07(NativeDB db)
        : base(db,
               6,
               "ALTER TABLE LaunchMonitorData ADD DeviceTypeEnum INTEGER")
    {
    }
}
