/*
 * Renames StrokeData's first column from StrokeDataDB to HardwareDataID and makes it the primary
 * key. It copies all 36 columns into the temporary table StrokeData_backup, drops StrokeData,
 * creates it under the new name and copies the rows back by position. Neither the backup nor the
 * new table declares column types; the 12-to-13 script later recreates StrokeData with typed
 * columns. The backup is temporary, but the script still drops it explicitly once the copy-back
 * has finished.
 */
namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// All behaviour comes from the SQL constant and the base step it is passed to. Because the new
    /// StrokeData declares HardwareDataID as primary key, two old rows sharing a StrokeDataDB value
    /// would make the copy-back INSERT fail on a key conflict.
    /// </summary>
    internal class MigrationStep7To8 : MigrationSimpleStep
    {
        //StrokeDataDB > HardwareDataID
        private const string SQL =
            @"
CREATE TEMPORARY TABLE StrokeData_backup(StrokeDataDB, LaunchDataClubSpeed, LaunchDataBallSpeed, LaunchDataSmashFactor, LaunchDataBallHorizontalAngle, LaunchDataBallVerticalAngle, LaunchDataDynamicLoft, LaunchDataFaceAngle, LaunchDataSpinRate , LaunchDataSpinAxisHorizontal , LaunchDataSpinAxisVertical , LaunchDataClubPath , LaunchDataAttackAngle , LaunchDataSwingPlaneHorizontal , LaunchDataSwingPlaneVertical , LandingLastMeasuredValid , LandingLastMeasuredTime , LandingLastMeasuredCarry , LandingLastMeasuredSide , LandingLastMeasuredHorizontalAngle , LandingLastMeasuredVerticalAngle , LandingLastMeasuredSpeed , LandingFlatImpactValid , LandingFlatImpactTime , LandingFlatImpactCarry , LandingFlatImpactSide , LandingFlatImpactHorizontalAngle , LandingFlatImpactVerticalAngle , LandingFlatImpactSpeed , LandingTotalValid , LandingTotalTime , LandingTotalCarry , LandingTotalSide , LandingTotalHorizontalAngle , LandingTotalVerticalAngle , LandingTotalSpeed);
INSERT INTO StrokeData_backup SELECT StrokeDataDB, LaunchDataClubSpeed, LaunchDataBallSpeed, LaunchDataSmashFactor, LaunchDataBallHorizontalAngle, LaunchDataBallVerticalAngle, LaunchDataDynamicLoft, LaunchDataFaceAngle, LaunchDataSpinRate , LaunchDataSpinAxisHorizontal , LaunchDataSpinAxisVertical , LaunchDataClubPath , LaunchDataAttackAngle , LaunchDataSwingPlaneHorizontal , LaunchDataSwingPlaneVertical , LandingLastMeasuredValid , LandingLastMeasuredTime , LandingLastMeasuredCarry , LandingLastMeasuredSide , LandingLastMeasuredHorizontalAngle , LandingLastMeasuredVerticalAngle , LandingLastMeasuredSpeed , LandingFlatImpactValid , LandingFlatImpactTime , LandingFlatImpactCarry , LandingFlatImpactSide , LandingFlatImpactHorizontalAngle , LandingFlatImpactVerticalAngle , LandingFlatImpactSpeed , LandingTotalValid , LandingTotalTime , LandingTotalCarry , LandingTotalSide , LandingTotalHorizontalAngle , LandingTotalVerticalAngle , LandingTotalSpeed FROM StrokeData;
DROP TABLE StrokeData;
CREATE TABLE StrokeData(HardwareDataID, LaunchDataClubSpeed, LaunchDataBallSpeed, LaunchDataSmashFactor, LaunchDataBallHorizontalAngle, LaunchDataBallVerticalAngle, LaunchDataDynamicLoft, LaunchDataFaceAngle, LaunchDataSpinRate , LaunchDataSpinAxisHorizontal , LaunchDataSpinAxisVertical , LaunchDataClubPath , LaunchDataAttackAngle , LaunchDataSwingPlaneHorizontal , LaunchDataSwingPlaneVertical , LandingLastMeasuredValid , LandingLastMeasuredTime , LandingLastMeasuredCarry , LandingLastMeasuredSide , LandingLastMeasuredHorizontalAngle , LandingLastMeasuredVerticalAngle , LandingLastMeasuredSpeed , LandingFlatImpactValid , LandingFlatImpactTime , LandingFlatImpactCarry , LandingFlatImpactSide , LandingFlatImpactHorizontalAngle , LandingFlatImpactVerticalAngle , LandingFlatImpactSpeed , LandingTotalValid , LandingTotalTime , LandingTotalCarry , LandingTotalSide , LandingTotalHorizontalAngle , LandingTotalVerticalAngle , LandingTotalSpeed, primary key (HardwareDataID));
INSERT INTO StrokeData SELECT StrokeDataDB, LaunchDataClubSpeed, LaunchDataBallSpeed, LaunchDataSmashFactor, LaunchDataBallHorizontalAngle, LaunchDataBallVerticalAngle, LaunchDataDynamicLoft, LaunchDataFaceAngle, LaunchDataSpinRate , LaunchDataSpinAxisHorizontal , LaunchDataSpinAxisVertical , LaunchDataClubPath , LaunchDataAttackAngle , LaunchDataSwingPlaneHorizontal , LaunchDataSwingPlaneVertical , LandingLastMeasuredValid , LandingLastMeasuredTime , LandingLastMeasuredCarry , LandingLastMeasuredSide , LandingLastMeasuredHorizontalAngle , LandingLastMeasuredVerticalAngle , LandingLastMeasuredSpeed , LandingFlatImpactValid , LandingFlatImpactTime , LandingFlatImpactCarry , LandingFlatImpactSide , LandingFlatImpactHorizontalAngle , LandingFlatImpactVerticalAngle , LandingFlatImpactSpeed , LandingTotalValid , LandingTotalTime , LandingTotalCarry , LandingTotalSide , LandingTotalHorizontalAngle , LandingTotalVerticalAngle , LandingTotalSpeed FROM StrokeData_backup;
DROP TABLE StrokeData_backup;";

        /// <summary>
        /// Passes 7 and the script to the base step. The copy-back SELECT reads StrokeDataDB from
        /// the backup, while the new table names that column HardwareDataID. Positional INSERT ...
        /// SELECT makes this mapping work, so the key must stay first in every column list.
        /// </summary>
        public MigrationStep7To8(NativeDB db) : base(db, 7, SQL) {}
    }
}
