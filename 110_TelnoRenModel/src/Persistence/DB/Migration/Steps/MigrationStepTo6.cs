/*
 * Migration step that gives the base step an ALTER TABLE adding an INTEGER TakeTypeEnum column to
 * Take; existing rows hold NULL there.
 */
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
	internal class MigrationStepTo6 : MigrationSimpleStep
	{
		public MigrationStepTo6(NativeDB db)
			: base(db, 5, "ALTER TABLE Take ADD TakeTypeEnum INTEGER")
		{
		}
	}
}
