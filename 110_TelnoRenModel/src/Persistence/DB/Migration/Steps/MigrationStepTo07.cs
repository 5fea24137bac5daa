/*
 * Migration from version 6 to 7, adding an INTEGER DeviceTypeEnum column to LaunchMonitorData.
 */
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
	class MigrationStepTo07 : MigrationSimpleStep
	{
		public MigrationStepTo07(NativeDB db) : base(db, 6, @"ALTER TABLE LaunchMonitorData ADD DeviceTypeEnum INTEGER")
		{
		}
	}
}
