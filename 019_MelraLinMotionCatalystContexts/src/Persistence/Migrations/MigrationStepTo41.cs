/*
 * Rebuilds StrokeData with LaunchMonitorDataID as a non-null primary key, using create, copy, drop
 * and rename. Only the columns listed in the script survive. Any other column the old StrokeData
 * table had is lost, along with its data.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal sealed class MigrationStepTo41 : MigrationSimpleStep
{
    /// <summary>
    /// The INSERT has no column list, so values map by position and the SELECT order must match the
    /// CREATE order. The word INTEGER after each of the three Valid columns only names the result
    /// column and doesn't change the value. Old rows with a duplicate or null LaunchMonitorDataID
    /// would make the copy fail. The drop and rename come after the copy, so StrokeData is replaced
    /// only once its rows are in the new table.
    /// </summary>
    private const string Sql = """

                               CREATE TABLE StrokeData_tmp (LaunchMonitorDataID INTEGER not null, LaunchDataClubSpeed NUMERIC, LaunchDataBallSpeed NUMERIC, LaunchDataSmashFactor NUMERIC, LaunchDataBallHorizontalAngle NUMERIC, LaunchDataBallVerticalAngle NUMERIC, LaunchDataDynamicLoft NUMERIC, LaunchDataFaceAngle NUMERIC, LaunchDataSpinRate NUMERIC, LaunchDataSpinAxisHorizontal NUMERIC, LaunchDataSpinAxisVertical NUMERIC, LaunchDataClubPath NUMERIC, LaunchDataAttackAngle NUMERIC, LaunchDataSwingPlaneHorizontal NUMERIC, LaunchDataSwingPlaneVertical NUMERIC, LaunchDataDCOR NUMERIC, LaunchDataBackspinMagnitude NUMERIC, LaunchDataSidespinMagnitude NUMERIC, LaunchDataSidespinMod NUMERIC, LaunchDataImpactElevation NUMERIC, LandingLastMeasuredValid INTEGER, LandingLastMeasuredTime NUMERIC, LandingLastMeasuredCarry NUMERIC, LandingLastMeasuredSide NUMERIC, LandingLastMeasuredHorizontalAngle NUMERIC, LandingLastMeasuredVerticalAngle NUMERIC, LandingLastMeasuredSpeed NUMERIC, LandingFlatImpactValid INTEGER, LandingFlatImpactTime NUMERIC, LandingFlatImpactCarry NUMERIC, LandingFlatImpactSide NUMERIC, LandingFlatImpactHorizontalAngle NUMERIC, LandingFlatImpactVerticalAngle NUMERIC, LandingFlatImpactSpeed NUMERIC, LandingTotalValid INTEGER, LandingTotalTime NUMERIC, LandingTotalCarry NUMERIC, LandingTotalSide NUMERIC, LandingTotalHorizontalAngle NUMERIC, LandingTotalVerticalAngle NUMERIC, LandingTotalSpeed NUMERIC, primary key (LaunchMonitorDataID));
                               INSERT INTO StrokeData_tmp SELECT LaunchMonitorDataID, LaunchDataClubSpeed, LaunchDataBallSpeed, LaunchDataSmashFactor, LaunchDataBallHorizontalAngle, LaunchDataBallVerticalAngle, LaunchDataDynamicLoft, LaunchDataFaceAngle, LaunchDataSpinRate, LaunchDataSpinAxisHorizontal, LaunchDataSpinAxisVertical, LaunchDataClubPath, LaunchDataAttackAngle, LaunchDataSwingPlaneHorizontal, LaunchDataSwingPlaneVertical, LaunchDataDCOR, LaunchDataBackspinMagnitude, LaunchDataSidespinMagnitude, LaunchDataSidespinMod, LaunchDataImpactElevation, LandingLastMeasuredValid INTEGER, LandingLastMeasuredTime, LandingLastMeasuredCarry, LandingLastMeasuredSide, LandingLastMeasuredHorizontalAngle, LandingLastMeasuredVerticalAngle, LandingLastMeasuredSpeed, LandingFlatImpactValid INTEGER, LandingFlatImpactTime, LandingFlatImpactCarry, LandingFlatImpactSide, LandingFlatImpactHorizontalAngle, LandingFlatImpactVerticalAngle, LandingFlatImpactSpeed, LandingTotalValid INTEGER, LandingTotalTime, LandingTotalCarry, LandingTotalSide, LandingTotalHorizontalAngle, LandingTotalVerticalAngle, LandingTotalSpeed FROM StrokeData;
                               DROP TABLE StrokeData;
                               ALTER TABLE StrokeData_tmp RENAME TO StrokeData;

                               """;

    /// <summary>
    /// The base receives version 40 together with the script.
    /// </summary>
    public MigrationStepTo41(NativeDB db) : base(db, 40, Sql)
    {
    }
}
