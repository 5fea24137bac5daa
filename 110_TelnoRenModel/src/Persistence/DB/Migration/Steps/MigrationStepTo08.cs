/*
 * Renames the key column of the StrokeData table from StrokeDataDB to HardwareDataID and makes it
 * the primary key, keeping every other column and every row. The rows are copied into a temporary
 * backup table, and the original table is dropped. The table is then recreated under the new
 * column name, the rows are copied back, and the backup is dropped. The whole change is one SQL
 * script, handed to the MigrationSimpleStep base together with the database and the number 7.
 */
namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
	internal class MigrationStepTo08 : MigrationSimpleStep
	{
		/// <summary>
		/// Passes on the database, the script and the number 7, which is one less than the 8 in the
		/// class name; every other step in this document uses the same offset.
		/// </summary>
		public MigrationStepTo08(DB.NativeSQL.NativeDB db)
			: base(db, 7, SQL)
		{}

		/// <summary>
		/// Both INSERT ... SELECT statements match columns by position, not by name, and that is
		/// how the StrokeDataDB values land in the new HardwareDataID column. Adding, removing or
		/// reordering a column in one list but not in the others shifts every later value into the
		/// wrong column. Duplicate StrokeDataDB values break the new primary key and stop the
		/// second INSERT. By then the original table is already dropped, so the rows exist only in
		/// the temporary backup, which lasts only as long as the database connection.
		/// </summary>
		private const string SQL = @"
CREATE TEMPORARY TABLE StrokeData_backup(StrokeDataDB, LaunchDataClubSpeed, LaunchDataBallSpeed, LaunchDataSmashFactor, LaunchDataBallHorizontalAngle, LaunchDataBallVerticalAngle, LaunchDataDynamicLoft, LaunchDataFaceAngle, LaunchDataSpinRate , LaunchDataSpinAxisHorizontal , LaunchDataSpinAxisVertical , LaunchDataClubPath , LaunchDataAttackAngle , LaunchDataSwingPlaneHorizontal , LaunchDataSwingPlaneVertical , LandingLastMeasuredValid , LandingLastMeasuredTime , LandingLastMeasuredCarry , LandingLastMeasuredSide , LandingLastMeasuredHorizontalAngle , LandingLastMeasuredVerticalAngle , LandingLastMeasuredSpeed , LandingFlatImpactValid , LandingFlatImpactTime , LandingFlatImpactCarry , LandingFlatImpactSide , LandingFlatImpactHorizontalAngle , LandingFlatImpactVerticalAngle , LandingFlatImpactSpeed , LandingTotalValid , LandingTotalTime , LandingTotalCarry , LandingTotalSide , LandingTotalHorizontalAngle , LandingTotalVerticalAngle , LandingTotalSpeed);
INSERT INTO StrokeData_backup SELECT StrokeDataDB, LaunchDataClubSpeed, LaunchDataBallSpeed, LaunchDataSmashFactor, LaunchDataBallHorizontalAngle, LaunchDataBallVerticalAngle, LaunchDataDynamicLoft, LaunchDataFaceAngle, LaunchDataSpinRate , LaunchDataSpinAxisHorizontal , LaunchDataSpinAxisVertical , LaunchDataClubPath , LaunchDataAttackAngle , LaunchDataSwingPlaneHorizontal , LaunchDataSwingPlaneVertical , LandingLastMeasuredValid , LandingLastMeasuredTime , LandingLastMeasuredCarry , LandingLastMeasuredSide , LandingLastMeasuredHorizontalAngle , LandingLastMeasuredVerticalAngle , LandingLastMeasuredSpeed , LandingFlatImpactValid , LandingFlatImpactTime , LandingFlatImpactCarry , LandingFlatImpactSide , LandingFlatImpactHorizontalAngle , LandingFlatImpactVerticalAngle , LandingFlatImpactSpeed , LandingTotalValid , LandingTotalTime , LandingTotalCarry , LandingTotalSide , LandingTotalHorizontalAngle , LandingTotalVerticalAngle , LandingTotalSpeed FROM StrokeData;
DROP TABLE StrokeData;
CREATE TABLE StrokeData(HardwareDataID, LaunchDataClubSpeed, LaunchDataBallSpeed, LaunchDataSmashFactor, LaunchDataBallHorizontalAngle, LaunchDataBallVerticalAngle, LaunchDataDynamicLoft, LaunchDataFaceAngle, LaunchDataSpinRate , LaunchDataSpinAxisHorizontal , LaunchDataSpinAxisVertical , LaunchDataClubPath , LaunchDataAttackAngle , LaunchDataSwingPlaneHorizontal , LaunchDataSwingPlaneVertical , LandingLastMeasuredValid , LandingLastMeasuredTime , LandingLastMeasuredCarry , LandingLastMeasuredSide , LandingLastMeasuredHorizontalAngle , LandingLastMeasuredVerticalAngle , LandingLastMeasuredSpeed , LandingFlatImpactValid , LandingFlatImpactTime , LandingFlatImpactCarry , LandingFlatImpactSide , LandingFlatImpactHorizontalAngle , LandingFlatImpactVerticalAngle , LandingFlatImpactSpeed , LandingTotalValid , LandingTotalTime , LandingTotalCarry , LandingTotalSide , LandingTotalHorizontalAngle , LandingTotalVerticalAngle , LandingTotalSpeed, primary key (HardwareDataID));
INSERT INTO StrokeData SELECT StrokeDataDB, LaunchDataClubSpeed, LaunchDataBallSpeed, LaunchDataSmashFactor, LaunchDataBallHorizontalAngle, LaunchDataBallVerticalAngle, LaunchDataDynamicLoft, LaunchDataFaceAngle, LaunchDataSpinRate , LaunchDataSpinAxisHorizontal , LaunchDataSpinAxisVertical , LaunchDataClubPath , LaunchDataAttackAngle , LaunchDataSwingPlaneHorizontal , LaunchDataSwingPlaneVertical , LandingLastMeasuredValid , LandingLastMeasuredTime , LandingLastMeasuredCarry , LandingLastMeasuredSide , LandingLastMeasuredHorizontalAngle , LandingLastMeasuredVerticalAngle , LandingLastMeasuredSpeed , LandingFlatImpactValid , LandingFlatImpactTime , LandingFlatImpactCarry , LandingFlatImpactSide , LandingFlatImpactHorizontalAngle , LandingFlatImpactVerticalAngle , LandingFlatImpactSpeed , LandingTotalValid , LandingTotalTime , LandingTotalCarry , LandingTotalSide , LandingTotalHorizontalAngle , LandingTotalVerticalAngle , LandingTotalSpeed FROM StrokeData_backup;
DROP TABLE StrokeData_backup;";
	}
}
