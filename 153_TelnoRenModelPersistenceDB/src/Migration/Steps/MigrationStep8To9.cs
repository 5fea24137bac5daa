/*
 * Adds Comment and ClubTypeEnum columns to Take in place; with no default given, existing rows get
 * NULL in both.
 */
namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    internal class MigrationStep8To9 : MigrationSimpleStep
    {
        private const string SQL =
@"
ALTER TABLE Take ADD Comment TEXT;
ALTER TABLE Take ADD ClubTypeEnum INTEGER;";

        public MigrationStep8To9(NativeDB db) : base(db, 8, SQL) {}
    }
}
