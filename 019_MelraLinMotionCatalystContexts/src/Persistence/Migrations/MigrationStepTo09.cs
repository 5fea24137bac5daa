/*
 * Adds two columns to the Take table, Comment as text and ClubTypeEnum as an integer, and rows
 * that already exist read NULL in both.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations
{
    internal sealed class MigrationStepTo09 : MigrationSimpleStep
    {
        private const string SQL = """

                                 ALTER TABLE Take ADD Comment TEXT;
                                 ALTER TABLE Take ADD ClubTypeEnum INTEGER;
                                 """;

        public MigrationStepTo09(NativeDB db) : base(db, 8, SQL) {}
    }
}
