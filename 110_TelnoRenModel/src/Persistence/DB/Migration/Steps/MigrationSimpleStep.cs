/*
 * A migration step whose entire work is one non-query SQL string, run inside the base class's
 * transaction; subclasses supply only the source version and the SQL.
 */
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
	class MigrationSimpleStep : MigrationStepBase
	{
		private readonly string _nonQuerySqlStatements;


		protected MigrationSimpleStep(NativeDB db, int fromVersion, string nonQuerySqlStatements, TimeSpan estimatedDuration) : base(db, fromVersion,estimatedDuration)
		{
			_nonQuerySqlStatements = nonQuerySqlStatements;
		}


		/// <summary>
		/// Without a duration, the base uses its default 500 ms estimate.
		/// </summary>
		protected MigrationSimpleStep(NativeDB db, int fromVersion, string nonQuerySqlStatements) : base(db, fromVersion)
		{
			_nonQuerySqlStatements = nonQuerySqlStatements;
		}


		protected override void MigrationScript()
		{
			DB.ExecuteNonQuery(_nonQuerySqlStatements);
		}
	}
}
