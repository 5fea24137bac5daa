/*
 * Migration step whose SQL is two semicolon-separated statements in one string, adding a TEXT
 * Comment column and an INTEGER ClubTypeEnum column to Take.
 */
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
	internal class MigrationStepTo9 : MigrationSimpleStep
	{
		private const string SQL = "\r\nALTER TABLE Take ADD Comment TEXT;\r\nALTER TABLE Take ADD ClubTypeEnum INTEGER;";

		public MigrationStepTo9(NativeDB db)
			: base(db, 8, "\r\nALTER TABLE Take ADD Comment TEXT;\r\nALTER TABLE Take ADD ClubTypeEnum INTEGER;")
		{
		}
	}
}
