/*
 * Migration step that gives the base step an ALTER TABLE adding an INTEGER DeviceTypeEnum column
 * to LaunchMonitorData; existing rows hold NULL there.
 */
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
	internal class MigrationStepTo7 : MigrationSimpleStep
	{
		public MigrationStepTo7(NativeDB db)
			: base(db, 6, "ALTER TABLE LaunchMonitorData ADD DeviceTypeEnum INTEGER")
		{
		}
	}
}
