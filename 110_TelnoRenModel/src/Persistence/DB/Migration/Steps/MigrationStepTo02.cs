/*
 * Migration from version 1 to 2, adding an INTEGER ForcePlateType column to ForcePlateData.
 */
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
	class MigrationStepTo02 : MigrationSimpleStep
	{
		public MigrationStepTo02(NativeDB db) : base(db, 1, @"ALTER TABLE ForcePlateData ADD ForcePlateType INTEGER")
		{
		}
	}
}
