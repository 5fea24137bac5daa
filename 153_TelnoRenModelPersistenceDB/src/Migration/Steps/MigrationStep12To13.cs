/*
 * Renames two columns in one script. StrokeData's primary key HardwareDataID becomes
 * LaunchMonitorDataID, and the PressureData column of PressureData_Samples becomes PressureDataID.
 * Each table is rebuilt the same way: copy every row into a _Backup table, drop the original,
 * create it again under the new column name, copy the rows back, then drop the backup. The two
 * rebuilds touch different tables and do not depend on each other. Within each rebuild, though,
 * the statements must run in the written order, or rows are lost or the copy-back finds no source.
 */
namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// A single-script step: besides the SQL constant, it only has a constructor that hands that
    /// script to MigrationSimpleStep.
    /// </summary>
    internal class MigrationStep12To13 : MigrationSimpleStep
    {
        /// <summary>
        /// StrokeData carries 36 columns: the key, 14 LaunchData values and three Landing groups of
        /// 7 (LastMeasured, FlatImpact, Total). The old and new lists differ only in the first
        /// name, so the first selected value always fills the new key. For example, a row stored
        /// with HardwareDataID 5 comes back with LaunchMonitorDataID 5, and its other 35 values
        /// keep their slots. PressureData_Samples works the same way over 6 columns, with
        /// PressureData, last, filling PressureDataID. Unlike the 7-to-8 rebuild, every column here
        /// has a declared type, such as INTEGER, NUMERIC or BLOB.
        /// </summary>
        private const string SQL =
        @"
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

        /// <summary>
        /// Passes 12 and the two-table script to the base step; nothing else is set here.
        /// </summary>
        public MigrationStep12To13(NativeDB db) : base(db, 12, SQL) {}
    }
}
