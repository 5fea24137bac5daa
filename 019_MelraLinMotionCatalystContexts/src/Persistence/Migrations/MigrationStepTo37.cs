/*
 * Adds an integer SportID column to Take; existing and new rows default to 1.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal sealed class MigrationStepTo37(NativeDB db) : MigrationSimpleStep(db, 36, SQL)
{
    private const string SQL = """
                               Alter TABLE Take ADD SportID INTEGER Default 1
                               """;
}
