/*
 * Migration from version 5 to 6, adding an INTEGER TakeTypeEnum column to Take.
 */
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
	class MigrationStepTo06 : MigrationSimpleStep
	{
		public MigrationStepTo06(NativeDB db) : base(db, 5, @"ALTER TABLE Take ADD TakeTypeEnum INTEGER")
		{
		}
	}
}
