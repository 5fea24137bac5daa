/*
 * Adds a Comment text column and a ClubTypeEnum integer column to the existing Take table.
 */
namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
	internal class MigrationStepTo09 : MigrationSimpleStep
	{
		public MigrationStepTo09(DB.NativeSQL.NativeDB db)
			: base(db, 8, SQL)
		{}

		private const string SQL = @"
ALTER TABLE Take ADD Comment TEXT;
ALTER TABLE Take ADD ClubTypeEnum INTEGER;";
	}
}
