/*
 * Adds nullable centre-of-mass X, Y and Z integer columns to both Student and Take, defaulting to
 * NULL. It also adds a non-null FootLengthMm to Take, defaulting to 0.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal sealed class MigrationStepTo45 : MigrationSimpleStep
{
    /// <summary>
    /// After this step Take carries the same four columns that Student has from this step and the
    /// previous one.
    /// </summary>
    private const string SQL = """
                               Alter TABLE Student ADD CenterOfMassXMm INT Default NULL;
                               Alter TABLE Student ADD CenterOfMassYMm INT Default NULL;
                               Alter TABLE Student ADD CenterOfMassZMm INT Default NULL;
                               Alter TABLE Take ADD CenterOfMassXMm INT Default NULL;
                               Alter TABLE Take ADD CenterOfMassYMm INT Default NULL;
                               Alter TABLE Take ADD CenterOfMassZMm INT Default NULL;
                               Alter TABLE Take ADD FootLengthMm INT NOT NULL Default 0;
                               """;

    public MigrationStepTo45(NativeDB db) : base(db, 44, SQL)
    {
    }
}
