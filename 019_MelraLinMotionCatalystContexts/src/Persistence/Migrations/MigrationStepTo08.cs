// ReSharper disable CommentTypo
// ReSharper disable StringLiteralTypo

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations
{
    /// <summary>
    /// Rebuilds the StrokeData table so that its first column, formerly StrokeDataDB, is named
    /// HardwareDataID and becomes the primary key, while every other listed column keeps its name
    /// and position. ALTER TABLE cannot add a primary key to an existing table, so the step copies
    /// the rows out, recreates the table and copies them back.
    /// </summary>
    internal sealed class MigrationStepTo08 : MigrationSimpleStep
    {
        /// <summary>
        /// The statements depend on running in the order written: the backup must be filled before
        /// StrokeData is dropped, and the new table must exist before the rows are copied back.
        /// Both INSERT ... SELECT statements match columns by position, not by name, which is how
        /// StrokeDataDB values land in HardwareDataID. Changing the order of one list without the
        /// others would shift data into the wrong columns. Any column of the old table that is
        /// missing from these lists is lost. Because HardwareDataID is now the primary key,
        /// duplicate StrokeDataDB values make the copy back fail.
        /// </summary>
        private const string SQL = """

                                 CREATE TEMPORARY TABLE StrokeData_backup(StrokeDataDB, LaunchDataClubSpeed, LaunchDataBallSpeed, LaunchDataSmashFactor, LaunchDataBallHorizontalAngle, LaunchDataBallVerticalAngle, LaunchDataDynamicLoft, LaunchDataFaceAngle, LaunchDataSpinRate , LaunchDataSpinAxisHorizontal , LaunchDataSpinAxisVertical , LaunchDataClubPath , LaunchDataAttackAngle , LaunchDataSwingPlaneHorizontal , LaunchDataSwingPlaneVertical , LandingLastMeasuredValid , LandingLastMeasuredTime , LandingLastMeasuredCarry , LandingLastMeasuredSide , LandingLastMeasuredHorizontalAngle , LandingLastMeasuredVerticalAngle , LandingLastMeasuredSpeed , LandingFlatImpactValid , LandingFlatImpactTime , LandingFlatImpactCarry , LandingFlatImpactSide , LandingFlatImpactHorizontalAngle , LandingFlatImpactVerticalAngle , LandingFlatImpactSpeed , LandingTotalValid , LandingTotalTime , LandingTotalCarry , LandingTotalSide , LandingTotalHorizontalAngle , LandingTotalVerticalAngle , LandingTotalSpeed);
                                 INSERT INTO StrokeData_backup SELECT StrokeDataDB, LaunchDataClubSpeed, LaunchDataBallSpeed, LaunchDataSmashFactor, LaunchDataBallHorizontalAngle, LaunchDataBallVerticalAngle, LaunchDataDynamicLoft, LaunchDataFaceAngle, LaunchDataSpinRate , LaunchDataSpinAxisHorizontal , LaunchDataSpinAxisVertical , LaunchDataClubPath , LaunchDataAttackAngle , LaunchDataSwingPlaneHorizontal , LaunchDataSwingPlaneVertical , LandingLastMeasuredValid , LandingLastMeasuredTime , LandingLastMeasuredCarry , LandingLastMeasuredSide , LandingLastMeasuredHorizontalAngle , LandingLastMeasuredVerticalAngle , LandingLastMeasuredSpeed , LandingFlatImpactValid , LandingFlatImpactTime , LandingFlatImpactCarry , LandingFlatImpactSide , LandingFlatImpactHorizontalAngle , LandingFlatImpactVerticalAngle , LandingFlatImpactSpeed , LandingTotalValid , LandingTotalTime , LandingTotalCarry , LandingTotalSide , LandingTotalHorizontalAngle , LandingTotalVerticalAngle , LandingTotalSpeed FROM StrokeData;
                                 DROP TABLE StrokeData;
                                 CREATE TABLE StrokeData(HardwareDataID, LaunchDataClubSpeed, LaunchDataBallSpeed, LaunchDataSmashFactor, LaunchDataBallHorizontalAngle, LaunchDataBallVerticalAngle, LaunchDataDynamicLoft, LaunchDataFaceAngle, LaunchDataSpinRate , LaunchDataSpinAxisHorizontal , LaunchDataSpinAxisVertical , LaunchDataClubPath , LaunchDataAttackAngle , LaunchDataSwingPlaneHorizontal , LaunchDataSwingPlaneVertical , LandingLastMeasuredValid , LandingLastMeasuredTime , LandingLastMeasuredCarry , LandingLastMeasuredSide , LandingLastMeasuredHorizontalAngle , LandingLastMeasuredVerticalAngle , LandingLastMeasuredSpeed , LandingFlatImpactValid , LandingFlatImpactTime , LandingFlatImpactCarry , LandingFlatImpactSide , LandingFlatImpactHorizontalAngle , LandingFlatImpactVerticalAngle , LandingFlatImpactSpeed , LandingTotalValid , LandingTotalTime , LandingTotalCarry , LandingTotalSide , LandingTotalHorizontalAngle , LandingTotalVerticalAngle , LandingTotalSpeed, primary key (HardwareDataID));
                                 INSERT INTO StrokeData SELECT StrokeDataDB, LaunchDataClubSpeed, LaunchDataBallSpeed, LaunchDataSmashFactor, LaunchDataBallHorizontalAngle, LaunchDataBallVerticalAngle, LaunchDataDynamicLoft, LaunchDataFaceAngle, LaunchDataSpinRate , LaunchDataSpinAxisHorizontal , LaunchDataSpinAxisVertical , LaunchDataClubPath , LaunchDataAttackAngle , LaunchDataSwingPlaneHorizontal , LaunchDataSwingPlaneVertical , LandingLastMeasuredValid , LandingLastMeasuredTime , LandingLastMeasuredCarry , LandingLastMeasuredSide , LandingLastMeasuredHorizontalAngle , LandingLastMeasuredVerticalAngle , LandingLastMeasuredSpeed , LandingFlatImpactValid , LandingFlatImpactTime , LandingFlatImpactCarry , LandingFlatImpactSide , LandingFlatImpactHorizontalAngle , LandingFlatImpactVerticalAngle , LandingFlatImpactSpeed , LandingTotalValid , LandingTotalTime , LandingTotalCarry , LandingTotalSide , LandingTotalHorizontalAngle , LandingTotalVerticalAngle , LandingTotalSpeed FROM StrokeData_backup;
                                 DROP TABLE StrokeData_backup;
                                 """;

        /// <summary>
        /// Hands the database, the number 7 and the script to MigrationSimpleStep. In every step
        /// shown, this number is one less than the number in the class name, and the script is the
        /// only work the step adds.
        /// </summary>
        public MigrationStepTo08(NativeDB db) : base(db, 7, SQL) {}
    }
}
