/*
 * Adds centre-of-mass columns to Student and Take plus a foot-length column to Take, as the step
 * from version 44; existing rows get a NULL centre of mass and a foot length of 0.
 */
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps;

internal sealed class MigrationStepTo45 : MigrationSimpleStep
{
    private const string SQL =
"Alter TABLE Student ADD CenterOfMassXMm INT Default NULL; " +
"Alter TABLE Student ADD CenterOfMassYMm INT Default NULL; " +
"Alter TABLE Student ADD CenterOfMassZMm INT Default NULL; " +
"Alter TABLE Take ADD CenterOfMassXMm INT Default NULL; " +
"Alter TABLE Take ADD CenterOfMassYMm INT Default NULL; " +
"Alter TABLE Take ADD CenterOfMassZMm INT Default NULL; " +
"Alter TABLE Take ADD FootLengthMm INT NOT NULL Default 0;";

    public MigrationStepTo45( NativeDB db ) : base( db, 44, SQL )
    {
    }
}
