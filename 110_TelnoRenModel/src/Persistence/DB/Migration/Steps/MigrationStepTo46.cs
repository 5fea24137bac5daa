/*
 * Adds device-identifier columns to ForceData and PressureData as the step from version 45;
 * existing rows get NULL in each new column.
 */
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps;

internal sealed class MigrationStepTo46 : MigrationSimpleStep
{
    private const string Sql =
"Alter TABLE ForceData ADD ForcePlateId text Default NULL; " +
"Alter TABLE ForceData ADD LayoutDeviceId text Default NULL; " +
"Alter TABLE PressureData ADD PressurePadId text Default NULL; " +
"Alter TABLE PressureData ADD LayoutDeviceId text Default NULL; ";

    public MigrationStepTo46(NativeDB db) : base( db, 45, Sql )
    {
    }
}
