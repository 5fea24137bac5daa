/*
 * Renames two key columns in one script: StrokeData's HardwareDataID becomes LaunchMonitorDataID,
 * and PressureData_Samples' PressureData becomes PressureDataID. Each table goes through the same
 * stages as in the earlier steps. The rows are copied into a regular backup table with declared
 * column types, the original is dropped and recreated under the new column name, the rows are
 * copied back by position, and the backup is dropped. The two rebuilds touch different tables, but
 * within each one the statements must run in the order written.
 */
namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
	/// <summary>
	/// The script reads the HardwareDataID column that MigrationStepTo08 creates, so it expects the
	/// StrokeData layout that step leaves behind.
	/// </summary>
	internal class MigrationStepTo13 : MigrationSimpleStep
	{
		/// <summary>
		/// Hands the database, the number 12 and the script to the MigrationSimpleStep base;
		/// nothing else is done here.
		/// </summary>
		public MigrationStepTo13(DB.NativeSQL.NativeDB db)
			: base(db, 12, SQL)
		{
		}

		/// <summary>
		/// The backups are ordinary tables created without IF NOT EXISTS, so each rebuild requires
		/// that no StrokeData_Backup or PressureData_Samples_Backup table is already present. Every
		/// INSERT ... SELECT maps columns by position. In the StrokeData copy back, the first
		/// selected column, HardwareDataID, fills LaunchMonitorDataID; in the samples copy back,
		/// the last selected column, PressureData, fills PressureDataID. The backup and the rebuilt
		/// table declare identical types, so a row takes the same type handling on both copies. Any
		/// row whose key is null or duplicated fails against the not-null primary key.
		/// </summary>
		private const string SQL = @"
CREATE TABLE StrokeData_Backup (HardwareDataID INTEGER not null, LaunchDataClubSpeed NUMERIC, LaunchDataBallSpeed NUMERIC, LaunchDataSmashFactor NUMERIC, LaunchDataBallHorizontalAngle NUMERIC, LaunchDataBallVerticalAngle NUMERIC, LaunchDataDynamicLoft NUMERIC, LaunchDataFaceAngle NUMERIC, LaunchDataSpinRate NUMERIC, LaunchDataSpinAxisHorizontal NUMERIC, LaunchDataSpinAxisVertical NUMERIC, LaunchDataClubPath NUMERIC, LaunchDataAttackAngle NUMERIC, LaunchDataSwingPlaneHorizontal NUMERIC, LaunchDataSwingPlaneVertical NUMERIC, LandingLastMeasuredValid INTEGER, LandingLastMeasuredTime NUMERIC, LandingLastMeasuredCarry NUMERIC, LandingLastMeasuredSide NUMERIC, LandingLastMeasuredHorizontalAngle NUMERIC, LandingLastMeasuredVerticalAngle NUMERIC, LandingLastMeasuredSpeed NUMERIC, LandingFlatImpactValid INTEGER, LandingFlatImpactTime NUMERIC, LandingFlatImpactCarry NUMERIC, LandingFlatImpactSide NUMERIC, LandingFlatImpactHorizontalAngle NUMERIC, LandingFlatImpactVerticalAngle NUMERIC, LandingFlatImpactSpeed NUMERIC, LandingTotalValid NUMERIC, LandingTotalTime NUMERIC, LandingTotalCarry NUMERIC, LandingTotalSide NUMERIC, LandingTotalHorizontalAngle NUMERIC, LandingTotalVerticalAngle NUMERIC, LandingTotalSpeed NUMERIC, primary key (HardwareDataID));
INSERT INTO StrokeData_Backup SELECT HardwareDataID, LaunchDataClubSpeed, LaunchDataBallSpeed, LaunchDataSmashFactor, LaunchDataBallHorizontalAngle, LaunchDataBallVerticalAngle, LaunchDataDynamicLoft, LaunchDataFaceAngle, LaunchDataSpinRate, LaunchDataSpinAxisHorizontal, LaunchDataSpinAxisVertical, LaunchDataClubPath, LaunchDataAttackAngle, LaunchDataSwingPlaneHorizontal, LaunchDataSwingPlaneVertical, LandingLastMeasuredValid, LandingLastMeasuredTime, LandingLastMeasuredCarry, LandingLastMeasuredSide, LandingLastMeasuredHorizontalAngle, LandingLastMeasuredVerticalAngle, LandingLastMeasuredSpeed, LandingFlatImpactValid, LandingFlatImpactTime, LandingFlatImpactCarry, LandingFlatImpactSide, LandingFlatImpactHorizontalAngle, LandingFlatImpactVerticalAngle, LandingFlatImpactSpeed, LandingTotalValid, LandingTotalTime, LandingTotalCarry, LandingTotalSide, LandingTotalHorizontalAngle, LandingTotalVerticalAngle, LandingTotalSpeed FROM StrokeData;
DROP TABLE StrokeData;
CREATE TABLE StrokeData (LaunchMonitorDataID INTEGER not null, LaunchDataClubSpeed NUMERIC, LaunchDataBallSpeed NUMERIC, LaunchDataSmashFactor NUMERIC, LaunchDataBallHorizontalAngle NUMERIC, LaunchDataBallVerticalAngle NUMERIC, LaunchDataDynamicLoft NUMERIC, LaunchDataFaceAngle NUMERIC, LaunchDataSpinRate NUMERIC, LaunchDataSpinAxisHorizontal NUMERIC, LaunchDataSpinAxisVertical NUMERIC, LaunchDataClubPath NUMERIC, LaunchDataAttackAngle NUMERIC, LaunchDataSwingPlaneHorizontal NUMERIC, LaunchDataSwingPlaneVertical NUMERIC, LandingLastMeasuredValid INTEGER, LandingLastMeasuredTime NUMERIC, LandingLastMeasuredCarry NUMERIC, LandingLastMeasuredSide NUMERIC, LandingLastMeasuredHorizontalAngle NUMERIC, LandingLastMeasuredVerticalAngle NUMERIC, LandingLastMeasuredSpeed NUMERIC, LandingFlatImpactValid INTEGER, LandingFlatImpactTime NUMERIC, LandingFlatImpactCarry NUMERIC, LandingFlatImpactSide NUMERIC, LandingFlatImpactHorizontalAngle NUMERIC, LandingFlatImpactVerticalAngle NUMERIC, LandingFlatImpactSpeed NUMERIC, LandingTotalValid NUMERIC, LandingTotalTime NUMERIC, LandingTotalCarry NUMERIC, LandingTotalSide NUMERIC, LandingTotalHorizontalAngle NUMERIC, LandingTotalVerticalAngle NUMERIC, LandingTotalSpeed NUMERIC, primary key (LaunchMonitorDataID));
INSERT INTO StrokeData SELECT HardwareDataID, LaunchDataClubSpeed, LaunchDataBallSpeed, LaunchDataSmashFactor, LaunchDataBallHorizontalAngle, LaunchDataBallVerticalAngle, LaunchDataDynamicLoft, LaunchDataFaceAngle, LaunchDataSpinRate, LaunchDataSpinAxisHorizontal, LaunchDataSpinAxisVertical, LaunchDataClubPath, LaunchDataAttackAngle, LaunchDataSwingPlaneHorizontal, LaunchDataSwingPlaneVertical, LandingLastMeasuredValid, LandingLastMeasuredTime, LandingLastMeasuredCarry, LandingLastMeasuredSide, LandingLastMeasuredHorizontalAngle, LandingLastMeasuredVerticalAngle, LandingLastMeasuredSpeed, LandingFlatImpactValid, LandingFlatImpactTime, LandingFlatImpactCarry, LandingFlatImpactSide, LandingFlatImpactHorizontalAngle, LandingFlatImpactVerticalAngle, LandingFlatImpactSpeed, LandingTotalValid, LandingTotalTime, LandingTotalCarry, LandingTotalSide, LandingTotalHorizontalAngle, LandingTotalVerticalAngle, LandingTotalSpeed FROM StrokeData_Backup;
DROP TABLE StrokeData_Backup;

CREATE TABLE PressureData_Samples_Backup (PressureSampleID  integer not null, TimeStamp INTEGER, Data BLOB, CellSpacingMetersX NUMERIC, CellSpacingMetersY NUMERIC, PressureData INTEGER, primary key (PressureSampleID));
INSERT INTO PressureData_Samples_Backup SELECT PressureSampleID, TimeStamp, Data, CellSpacingMetersX, CellSpacingMetersY, PressureData FROM PressureData_Samples;
DROP TABLE PressureData_Samples;
CREATE TABLE PressureData_Samples (PressureSampleID  integer not null, TimeStamp INTEGER, Data BLOB, CellSpacingMetersX NUMERIC, CellSpacingMetersY NUMERIC, PressureDataID INTEGER, primary key (PressureSampleID));
INSERT INTO PressureData_Samples SELECT PressureSampleID, TimeStamp, Data, CellSpacingMetersX, CellSpacingMetersY, PressureData FROM PressureData_Samples_Backup;
DROP TABLE PressureData_Samples_Backup;";

	}
}
