/*
 * Adds an integer OnlineID column to Take, with existing and new rows defaulting to 0.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal sealed class MigrationStepTo39(NativeDB db) : MigrationSimpleStep(db, 38, SQL)
{
    private const string SQL = """
                               Alter TABLE Take ADD OnlineID INTEGER Default 0
                               """;
}
