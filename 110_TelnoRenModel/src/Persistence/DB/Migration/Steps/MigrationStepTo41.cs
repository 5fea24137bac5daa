/*
 * Rebuilds StrokeData so that every measurement column except the LaunchMonitorDataID key accepts
 * NULL. It creates StrokeData_tmp with the new definitions, copies all rows, drops the old table
 * and renames the copy, all as one simple step from version 40.
 */
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps;

/// <summary>
/// Make landed data columns nullable.
/// </summary>
internal sealed class MigrationStepTo41 : MigrationSimpleStep
{
    /// <summary>
    /// Passes 40, the schema version this step upgrades, together with the rebuild script.
    /// </summary>
    public MigrationStepTo41( NativeDB db ) : base( db, 40, Sql )
    {
    }

    /// <summary>
    /// The INSERT fills StrokeData_tmp by column position, so the SELECT list must keep exactly the
    /// order and count of the CREATE list. The word INTEGER after the three Valid columns only acts
    /// as a result alias and does not change the copied values. Any StrokeData column not named
    /// here is not carried into the new table, and indexes of the old table are dropped with it
    /// unless they are defined again.
    /// </summary>
    private const string Sql =
@"
CREATE TABLE StrokeData_tmp (LaunchMonitorDataID INTEGER not null, LaunchDataClubSpeed NUMERIC, LaunchDataBallSpeed NUMERIC, LaunchDataSmashFactor NUMERIC, LaunchDataBallHorizontalAngle NUMERIC, LaunchDataBallVerticalAngle NUMERIC, LaunchDataDynamicLoft NUMERIC, LaunchDataFaceAngle NUMERIC, LaunchDataSpinRate NUMERIC, LaunchDataSpinAxisHorizontal NUMERIC, LaunchDataSpinAxisVertical NUMERIC, LaunchDataClubPath NUMERIC, LaunchDataAttackAngle NUMERIC, LaunchDataSwingPlaneHorizontal NUMERIC, LaunchDataSwingPlaneVertical NUMERIC, LaunchDataDCOR NUMERIC, LaunchDataBackspinMagnitude NUMERIC, LaunchDataSidespinMagnitude NUMERIC, LaunchDataSidespinMod NUMERIC, LaunchDataImpactElevation NUMERIC, LandingLastMeasuredValid INTEGER, LandingLastMeasuredTime NUMERIC, LandingLastMeasuredCarry NUMERIC, LandingLastMeasuredSide NUMERIC, LandingLastMeasuredHorizontalAngle NUMERIC, LandingLastMeasuredVerticalAngle NUMERIC, LandingLastMeasuredSpeed NUMERIC, LandingFlatImpactValid INTEGER, LandingFlatImpactTime NUMERIC, LandingFlatImpactCarry NUMERIC, LandingFlatImpactSide NUMERIC, LandingFlatImpactHorizontalAngle NUMERIC, LandingFlatImpactVerticalAngle NUMERIC, LandingFlatImpactSpeed NUMERIC, LandingTotalValid INTEGER, LandingTotalTime NUMERIC, LandingTotalCarry NUMERIC, LandingTotalSide NUMERIC, LandingTotalHorizontalAngle NUMERIC, LandingTotalVerticalAngle NUMERIC, LandingTotalSpeed NUMERIC, primary key (LaunchMonitorDataID));
INSERT INTO StrokeData_tmp SELECT LaunchMonitorDataID, LaunchDataClubSpeed, LaunchDataBallSpeed, LaunchDataSmashFactor, LaunchDataBallHorizontalAngle, LaunchDataBallVerticalAngle, LaunchDataDynamicLoft, LaunchDataFaceAngle, LaunchDataSpinRate, LaunchDataSpinAxisHorizontal, LaunchDataSpinAxisVertical, LaunchDataClubPath, LaunchDataAttackAngle, LaunchDataSwingPlaneHorizontal, LaunchDataSwingPlaneVertical, LaunchDataDCOR, LaunchDataBackspinMagnitude, LaunchDataSidespinMagnitude, LaunchDataSidespinMod, LaunchDataImpactElevation, LandingLastMeasuredValid INTEGER, LandingLastMeasuredTime, LandingLastMeasuredCarry, LandingLastMeasuredSide, LandingLastMeasuredHorizontalAngle, LandingLastMeasuredVerticalAngle, LandingLastMeasuredSpeed, LandingFlatImpactValid INTEGER, LandingFlatImpactTime, LandingFlatImpactCarry, LandingFlatImpactSide, LandingFlatImpactHorizontalAngle, LandingFlatImpactVerticalAngle, LandingFlatImpactSpeed, LandingTotalValid INTEGER, LandingTotalTime, LandingTotalCarry, LandingTotalSide, LandingTotalHorizontalAngle, LandingTotalVerticalAngle, LandingTotalSpeed FROM StrokeData;
DROP TABLE StrokeData;
ALTER TABLE StrokeData_tmp RENAME TO StrokeData;
";
}
