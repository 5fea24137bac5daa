/*
 * Adds a non-null integer FootLengthMm column to Student. Existing rows get 0, so the column is
 * never null.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal sealed class MigrationStepTo44 : MigrationSimpleStep
{
    private const string SQL = """
                               Alter TABLE Student ADD FootLengthMm INT NOT NULL Default 0
                               """;

    public MigrationStepTo44(NativeDB db) : base(db, 43, SQL)
    {
    }
}
