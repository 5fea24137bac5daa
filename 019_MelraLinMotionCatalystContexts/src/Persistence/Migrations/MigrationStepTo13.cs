/*
 * Renames a key column in two tables by rebuilding each one through a backup copy: in StrokeData,
 * HardwareDataID becomes LaunchMonitorDataID, and in PressureData_Samples, PressureData becomes
 * PressureDataID. Each rebuild creates a typed backup table, copies all rows into it, drops the
 * original, recreates the original under the new column name, copies the rows back and then drops
 * the backup. The two rebuilds touch separate tables and share nothing, but inside each one the
 * statements must run in the order written. The StrokeData part expects the HardwareDataID column
 * that MigrationStepTo08 creates.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations
{
    internal sealed class MigrationStepTo13 : MigrationSimpleStep
    {
        /// <summary>
        /// Unlike the rebuild in MigrationStepTo08, both the backup and the new StrokeData here
        /// declare column types: NUMERIC for the measurements, and INTEGER for the key and for most
        /// of the Valid columns. The copies map columns by position, so the final SELECT reads
        /// HardwareDataID from the backup and feeds it into LaunchMonitorDataID.
        /// PressureData_Samples works the same way, with PressureData moving into PressureDataID.
        /// The column lists in all four statements of each rebuild must stay in matching order to
        /// keep each value in its own column. The backups here are ordinary tables, and each
        /// rebuild removes its own backup at the end.
        /// </summary>
        private const string SQL = """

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
                                 DROP TABLE PressureData_Samples_Backup;
                                 """;

        /// <summary>
        /// Passes 12 together with the script, following the same pattern as the other steps, where
        /// the number given to MigrationSimpleStep is one below the number in the class name.
        /// </summary>
        public MigrationStepTo13(NativeDB db) : base(db, 12, SQL) {}
    }
}
