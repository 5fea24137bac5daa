/*
 * Adds nullable text columns to ForceData and PressureData: ForcePlateId or PressurePadId, plus a
 * LayoutDeviceId on each table. All of them are NULL for existing rows.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal sealed class MigrationStepTo46 : MigrationSimpleStep
{
    private const string Sql = """
                               Alter TABLE ForceData ADD ForcePlateId text Default NULL;
                               Alter TABLE ForceData ADD LayoutDeviceId text Default NULL;
                               Alter TABLE PressureData ADD PressurePadId text Default NULL;
                               Alter TABLE PressureData ADD LayoutDeviceId text Default NULL;
                               """;

    public MigrationStepTo46(NativeDB db) : base(db, 45, Sql)
    {
    }
}
