/*
 * Renames tables and columns across the schema in one SQL batch, backfills
 * VideoClip.IsMotionCaptureEnabled, then turns VideoClip.SourceType into an integer column.
 * MigrationScript runs the batch first and then picks one of two SourceType paths by checking
 * whether the column exists. A missing column is added as an integer and filled from clip name and
 * file path patterns. An existing text column is copied into a temporary integer column through a
 * fixed name-to-number table, NULL rows are inferred from the same patterns, and the new column
 * replaces the old one. Both helpers use the same pattern order, so a change to one should be made
 * in the other.
 */
using MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;
using MotionCatalyst.Logging;

using TelnoRen.Installation;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

/// <summary>
/// Migration step to version 82: Comprehensive session 5 model cleanup.
///
/// Renames:
/// - Tables: GroupSession→SessionGroup, Session→SessionStudent, FavoriteActivity→ActivityFavorite
/// - Primary keys: All →Id
/// - ClubID→ClubId, TakeID→Id, StudentID→Id, GroupSessionID→Id, GroupID→Id
/// - FavoriteActivityID→Id, ForceDataId→Id, HardwareDataID→Id, BookmarkID→Id, VideoClipID→Id
/// - StudentSportID→Id, LaunchMonitorDataID→LaunchMonitorDataId
/// - ForeignKeys: CalibrationID→CalibrationId, LensIntrinsicsCorrectionID→LensIntrinsicsCorrectionId
/// - Enums/Versions: TakeTypeEnum→Type, DeviceTypeEnum→DeviceType
///   RecordApplicationVersion→ApplicationVersion_Record, ExportApplicationVersion→ApplicationVersion_Export
/// - Durations/Resolution: DurationTicks→Duration, ResolutionTicks→Resolution, TimeTicks→Time
/// - Filenames: VideoFilename→VideoFilenameRaw, ThumbnailFilename→ThumbnailFilenameRaw
/// - Body: FootLengthMm→FootLength, UserWeightKg→UserWeight, IsLinks→IsLeftHanded
///   CenterOfMass X/Y/Z coordinates for Take and Student
/// - Trigger: BeforeTriggerDurationTicks→TriggerDuration_Before, AfterTriggerDurationTicks→TriggerDuration_After
/// - LaunchData: LaunchData_BallSpeed, LaunchData_BallVerticalAngle, etc.
/// - LandingData: LandingFlatImpact_BallSpeed, LandingFlatImpact_LaunchAngle, etc.
/// - LandingData: LandingLastMeasured_BallSpeed, LandingLastMeasured_LaunchAngle, etc.
/// - LandingData: LandingTotal_BallSpeed, LandingTotal_LaunchAngle, etc.
/// </summary>
internal sealed class MigrationStepTo82 : MigrationStepBase
{
    /// <summary>
    /// The sections must stay in this order. Tables are renamed first because later statements
    /// already use the new table names, such as SessionGroup and SessionStudent. Within each
    /// landing group, a second rename works on a name the first one produced. For example,
    /// LandingFlatImpactSpeed becomes LandingFlatImpact_BallSpeed and then LandingFlatImpact_Speed,
    /// and LandingFlatImpactVerticalAngle becomes LandingFlatImpact_LaunchAngle and then
    /// LandingFlatImpact_VerticalAngle. The net result only adds an underscore. CalibrationID
    /// becomes Id on ForceVectorCalibration but CalibrationId on ForceVectorCalibrationPoint, where
    /// it refers to the parent row.
    /// </summary>
    private const string Sql = @"

        -- ========================================
        -- TABLE RENAME OPERATIONS
        -- ========================================
        ALTER TABLE GroupSession RENAME TO SessionGroup;
        ALTER TABLE Session RENAME TO SessionStudent;
        ALTER TABLE FavoriteActivity RENAME TO ActivityFavorite;

        -- ========================================
        -- COLUMN RENAMES: PRIMARY KEYS TO 'Id'
        -- ========================================
        ALTER TABLE Club RENAME COLUMN ClubID TO Id;
        ALTER TABLE Take RENAME COLUMN TakeID TO Id;
        ALTER TABLE Student RENAME COLUMN StudentID TO Id;
        ALTER TABLE SessionGroup RENAME COLUMN GroupSessionID TO Id;
        ALTER TABLE StudentGroup RENAME COLUMN GroupID TO Id;
        ALTER TABLE SessionStudent RENAME COLUMN SessionID TO Id;
        ALTER TABLE Instructor RENAME COLUMN InstructorID TO Id;
        ALTER TABLE Lesson RENAME COLUMN LessonID TO Id;
        ALTER TABLE VideoClip RENAME COLUMN VideoClipID TO Id;
        ALTER TABLE TestSet RENAME COLUMN TestSetID TO Id;
        ALTER TABLE Bookmark RENAME COLUMN BookmarkID TO Id;
        ALTER TABLE PressureData RENAME COLUMN PressureDataID TO Id;
        ALTER TABLE ActivityFavorite RENAME COLUMN FavoriteActivityID TO Id;
        ALTER TABLE ForceData RENAME COLUMN ForceDataId TO Id;
        ALTER TABLE HardwareData RENAME COLUMN HardwareDataID TO Id;
        ALTER TABLE StudentSport RENAME COLUMN StudentSportID TO Id;
        ALTER TABLE StrokeData RENAME COLUMN LaunchMonitorDataID TO LaunchMonitorDataId;
        ALTER TABLE DataVisualsCalibrationHistory RENAME COLUMN DataVisualsCalibrationHistoryID TO Id;
        ALTER TABLE MotionCapture RENAME COLUMN MotionCaptureID TO Id;
        ALTER TABLE ForceVectorCalibration RENAME COLUMN CalibrationID TO Id;
        ALTER TABLE ForceVectorCalibrationPoint RENAME COLUMN CalibrationPointID TO Id;
        ALTER TABLE LensIntrinsicsCorrection RENAME COLUMN LensIntrinsicsCorrectionID TO Id;
        ALTER TABLE LensIntrinsicsCorrectionCameraMatrix RENAME COLUMN CameraMatrixID TO Id;
        ALTER TABLE LensIntrinsicsCorrectionDistortionCoefficients RENAME COLUMN DistortionCoefficientID TO Id;

        -- ========================================
        -- COLUMN RENAMES: FOREIGN KEYS CONSISTENCY
        -- ========================================
        ALTER TABLE ForceVectorCalibrationPoint RENAME COLUMN CalibrationID TO CalibrationId;
        ALTER TABLE LensIntrinsicsCorrectionCameraMatrix RENAME COLUMN LensIntrinsicsCorrectionID TO LensIntrinsicsCorrectionId;
        ALTER TABLE LensIntrinsicsCorrectionDistortionCoefficients RENAME COLUMN LensIntrinsicsCorrectionID TO LensIntrinsicsCorrectionId;

        -- ========================================
        -- COLUMN RENAMES: ENUM AND VERSION FIELDS
        -- ========================================
        ALTER TABLE Take RENAME COLUMN TakeTypeEnum TO Type;
        ALTER TABLE Take RENAME COLUMN RecordApplicationVersion TO ApplicationVersion_Record;
        ALTER TABLE Take RENAME COLUMN ExportApplicationVersion TO ApplicationVersion_Export;
        ALTER TABLE LaunchMonitorData RENAME COLUMN DeviceTypeEnum TO DeviceType;

        -- ========================================
        -- COLUMN RENAMES: COMMON FIELD CONVENTIONS
        -- ========================================
        ALTER TABLE VideoClip RENAME COLUMN DurationTicks TO Duration;
        ALTER TABLE VideoClip RENAME COLUMN ResolutionTicks TO Resolution;
        ALTER TABLE Bookmark RENAME COLUMN TimeTicks TO Time;
        ALTER TABLE Lesson RENAME COLUMN VideoFilename TO VideoFilenameRaw;
        ALTER TABLE Lesson RENAME COLUMN ThumbnailFilename TO ThumbnailFilenameRaw;

        -- ========================================
        -- COLUMN RENAMES: PHYSICAL ATTRIBUTES (BODY DATA)
        -- ========================================
        ALTER TABLE Take RENAME COLUMN FootLengthMm TO FootLength;
        ALTER TABLE Take RENAME COLUMN UserWeightKg TO UserWeight;
        ALTER TABLE Student RENAME COLUMN FootLengthMm TO FootLength;
        ALTER TABLE Student RENAME COLUMN UserWeightKg TO UserWeight;

        ALTER TABLE HardwareData RENAME COLUMN IsLinks TO IsLeftHanded;
        ALTER TABLE Student RENAME COLUMN IsLinks TO IsLeftHanded;

        ALTER TABLE Take RENAME COLUMN CenterOfMassXMm TO CenterOfMass_X;
        ALTER TABLE Take RENAME COLUMN CenterOfMassYMm TO CenterOfMass_Y;
        ALTER TABLE Take RENAME COLUMN CenterOfMassZMm TO CenterOfMass_Z;
        ALTER TABLE Student RENAME COLUMN CenterOfMassXMm TO CenterOfMass_X;
        ALTER TABLE Student RENAME COLUMN CenterOfMassYMm TO CenterOfMass_Y;
        ALTER TABLE Student RENAME COLUMN CenterOfMassZMm TO CenterOfMass_Z;

        -- ========================================
        -- COLUMN RENAMES: TRIGGER DURATION
        -- ========================================
        ALTER TABLE Take RENAME COLUMN BeforeTriggerDurationTicks TO TriggerDuration_Before;
        ALTER TABLE Take RENAME COLUMN AfterTriggerDurationTicks TO TriggerDuration_After;

        -- ========================================
        -- COLUMN RENAMES: STROKEDATA - LAUNCH DATA (Owned Entity)
        -- ========================================
        ALTER TABLE StrokeData RENAME COLUMN LaunchDataBallSpeed TO LaunchData_BallSpeed;
        ALTER TABLE StrokeData RENAME COLUMN LaunchDataBallVerticalAngle TO LaunchData_BallVerticalAngle;
        ALTER TABLE StrokeData RENAME COLUMN LaunchDataSpinRate TO LaunchData_SpinRate;
        ALTER TABLE StrokeData RENAME COLUMN LaunchDataClubSpeed TO LaunchData_ClubSpeed;
        ALTER TABLE StrokeData RENAME COLUMN LaunchDataSmashFactor TO LaunchData_SmashFactor;
        ALTER TABLE StrokeData RENAME COLUMN LaunchDataBallHorizontalAngle TO LaunchData_BallHorizontalAngle;
        ALTER TABLE StrokeData RENAME COLUMN LaunchDataDynamicLoft TO LaunchData_DynamicLoft;
        ALTER TABLE StrokeData RENAME COLUMN LaunchDataFaceAngle TO LaunchData_FaceAngle;
        ALTER TABLE StrokeData RENAME COLUMN LaunchDataSpinAxisHorizontal TO LaunchData_SpinAxisHorizontal;
        ALTER TABLE StrokeData RENAME COLUMN LaunchDataSpinAxisVertical TO LaunchData_SpinAxisVertical;
        ALTER TABLE StrokeData RENAME COLUMN LaunchDataClubPath TO LaunchData_ClubPath;
        ALTER TABLE StrokeData RENAME COLUMN LaunchDataAttackAngle TO LaunchData_AttackAngle;
        ALTER TABLE StrokeData RENAME COLUMN LaunchDataSwingPlaneHorizontal TO LaunchData_SwingPlaneHorizontal;
        ALTER TABLE StrokeData RENAME COLUMN LaunchDataSwingPlaneVertical TO LaunchData_SwingPlaneVertical;
        ALTER TABLE StrokeData RENAME COLUMN LaunchDataDCOR TO LaunchData_DCOR;
        ALTER TABLE StrokeData RENAME COLUMN LaunchDataBackspinMagnitude TO LaunchData_BackspinMagnitude;
        ALTER TABLE StrokeData RENAME COLUMN LaunchDataSidespinMagnitude TO LaunchData_SidespinMagnitude;
        ALTER TABLE StrokeData RENAME COLUMN LaunchDataSidespinMod TO LaunchData_SidespinMod;
        ALTER TABLE StrokeData RENAME COLUMN LaunchDataImpactElevation TO LaunchData_ImpactElevation;

        -- ========================================
        -- COLUMN RENAMES: STROKEDATA - LANDING DATA (Owned Entity)
        -- ========================================
        -- LandingFlatImpact
        ALTER TABLE StrokeData RENAME COLUMN LandingFlatImpactSpeed TO LandingFlatImpact_BallSpeed;
        ALTER TABLE StrokeData RENAME COLUMN LandingFlatImpactVerticalAngle TO LandingFlatImpact_LaunchAngle;
        ALTER TABLE StrokeData RENAME COLUMN LandingFlatImpactCarry TO LandingFlatImpact_Carry;
        ALTER TABLE StrokeData RENAME COLUMN LandingFlatImpactHorizontalAngle TO LandingFlatImpact_HorizontalAngle;
        ALTER TABLE StrokeData RENAME COLUMN LandingFlatImpactSide TO LandingFlatImpact_Side;
        ALTER TABLE StrokeData RENAME COLUMN LandingFlatImpact_BallSpeed TO LandingFlatImpact_Speed;
        ALTER TABLE StrokeData RENAME COLUMN LandingFlatImpactTime TO LandingFlatImpact_Time;
        ALTER TABLE StrokeData RENAME COLUMN LandingFlatImpactValid TO LandingFlatImpact_Valid;
        ALTER TABLE StrokeData RENAME COLUMN LandingFlatImpact_LaunchAngle TO LandingFlatImpact_VerticalAngle;

        -- LandingLastMeasured
        ALTER TABLE StrokeData RENAME COLUMN LandingLastMeasuredSpeed TO LandingLastMeasured_BallSpeed;
        ALTER TABLE StrokeData RENAME COLUMN LandingLastMeasuredVerticalAngle TO LandingLastMeasured_LaunchAngle;
        ALTER TABLE StrokeData RENAME COLUMN LandingLastMeasuredCarry TO LandingLastMeasured_Carry;
        ALTER TABLE StrokeData RENAME COLUMN LandingLastMeasuredHorizontalAngle TO LandingLastMeasured_HorizontalAngle;
        ALTER TABLE StrokeData RENAME COLUMN LandingLastMeasuredSide TO LandingLastMeasured_Side;
        ALTER TABLE StrokeData RENAME COLUMN LandingLastMeasured_BallSpeed TO LandingLastMeasured_Speed;
        ALTER TABLE StrokeData RENAME COLUMN LandingLastMeasuredTime TO LandingLastMeasured_Time;
        ALTER TABLE StrokeData RENAME COLUMN LandingLastMeasuredValid TO LandingLastMeasured_Valid;
        ALTER TABLE StrokeData RENAME COLUMN LandingLastMeasured_LaunchAngle TO LandingLastMeasured_VerticalAngle;

        -- LandingTotal
        ALTER TABLE StrokeData RENAME COLUMN LandingTotalSpeed TO LandingTotal_BallSpeed;
        ALTER TABLE StrokeData RENAME COLUMN LandingTotalVerticalAngle TO LandingTotal_LaunchAngle;
        ALTER TABLE StrokeData RENAME COLUMN LandingTotalCarry TO LandingTotal_Carry;
        ALTER TABLE StrokeData RENAME COLUMN LandingTotalHorizontalAngle TO LandingTotal_HorizontalAngle;
        ALTER TABLE StrokeData RENAME COLUMN LandingTotalSide TO LandingTotal_Side;
        ALTER TABLE StrokeData RENAME COLUMN LandingTotal_BallSpeed TO LandingTotal_Speed;
        ALTER TABLE StrokeData RENAME COLUMN LandingTotalTime TO LandingTotal_Time;
        ALTER TABLE StrokeData RENAME COLUMN LandingTotalValid TO LandingTotal_Valid;
        ALTER TABLE StrokeData RENAME COLUMN LandingTotal_LaunchAngle TO LandingTotal_VerticalAngle;

    ";

    /// <summary>
    /// Passes 81 to the base, one below the version in the class name. Every step shown follows the
    /// same pattern (83 passes 82, and so on up to 89 passing 88).
    /// </summary>
    public MigrationStepTo82(NativeDB db) : base(db, 81)
    {
        // Empty
    }

    /// <summary>
    /// The rename batch runs before anything touches VideoClip. The IsMotionCaptureEnabled backfill
    /// and the SourceType work do not depend on each other. The SourceType branch is decided once,
    /// from the schema as it stands after the batch, so exactly one of the two helpers runs.
    /// </summary>
    protected override void MigrationScript()
    {
        // Each statement names its table and old column directly, with no existence check like the
        // one the later steps use. The database must therefore contain every old name listed in
        // Sql for this batch to apply.
        DB.ExecuteNonQuery(Sql);

        // Backfill IsMotionCaptureEnabled to 0 for existing NULL rows.
        DB.ExecuteNonQuery(
            "UPDATE VideoClip SET IsMotionCaptureEnabled = 0 WHERE IsMotionCaptureEnabled IS NULL;"
        );

        // Handle SourceType conversion from TEXT to INTEGER.
        // Convert to INTEGER so EF enum mapping works correctly.
        if (!DB.CheckIfColumnExists("VideoClip", "SourceType"))
        {
            // This branch covers databases that never had a SourceType column at all. Inference
            // from name and path patterns is the only source of values for their existing rows.
            Log.Model.Debug("Creating SourceType column as INTEGER");
            // SQLite only allows adding a NOT NULL column when it has a non-null default. DEFAULT
            // 0 satisfies that rule and gives every existing row 0. InferSourceTypeFromPatterns
            // depends on this, because it only rewrites rows still at 0.
            DB.ExecuteNonQuery("ALTER TABLE VideoClip ADD COLUMN SourceType INTEGER DEFAULT 0 NOT NULL;");

            // Infer camera type from legacy filename patterns
            InferSourceTypeFromPatterns();
        }
        else
        {
            // This branch covers databases where SourceType already exists and holds text names
            // rather than numbers.
            Log.Model.Debug("Converting SourceType from TEXT to INTEGER");
            // Each text name is matched exactly with =, which is case-sensitive in SQLite by
            // default. For example, 'PointGrey' would not match 'PointGrey' written with different
            // casing. Any text not in the table, as well as 'Unknown', keeps the column default of
            // 0. Rows whose SourceType is NULL get a value only from the filename patterns.
            ConvertSourceTypeToInteger();
        }
    }

    /// <summary>
    /// Converts SourceType from TEXT to INTEGER by recreating the column.
    /// </summary>
    private void ConvertSourceTypeToInteger()
    {
        // Add a new INTEGER column
        DB.ExecuteNonQuery("ALTER TABLE VideoClip ADD COLUMN SourceTypeInt INTEGER DEFAULT 0;");

        // Map TEXT values to INTEGER
        DB.ExecuteNonQuery(@"
            UPDATE VideoClip SET SourceTypeInt = 0 WHERE SourceType = 'Unknown';
            UPDATE VideoClip SET SourceTypeInt = 1 WHERE SourceType = 'DirectShow';
            UPDATE VideoClip SET SourceTypeInt = 2 WHERE SourceType = 'DV';
            UPDATE VideoClip SET SourceTypeInt = 3 WHERE SourceType = 'ProsilicaGigE';
            UPDATE VideoClip SET SourceTypeInt = 4 WHERE SourceType = 'PointGrey';
            UPDATE VideoClip SET SourceTypeInt = 5 WHERE SourceType = 'File';
            UPDATE VideoClip SET SourceTypeInt = 6 WHERE SourceType = 'IDSUEye';
            UPDATE VideoClip SET SourceTypeInt = 7 WHERE SourceType = 'Ximea';
            UPDATE VideoClip SET SourceTypeInt = 8 WHERE SourceType = 'Halcon';
            UPDATE VideoClip SET SourceTypeInt = 9 WHERE SourceType = 'DebugCam';
            UPDATE VideoClip SET SourceTypeInt = 10 WHERE SourceType = 'Spinnaker';
            UPDATE VideoClip SET SourceTypeInt = 11 WHERE SourceType = 'MVS';
            UPDATE VideoClip SET SourceTypeInt = 12 WHERE SourceType = 'MobileCamera';
        ");

        // For NULL values, infer from legacy filename patterns before defaulting to Unknown
        DB.ExecuteNonQuery(@"
            UPDATE VideoClip SET SourceTypeInt = 4
                WHERE SourceType IS NULL AND (Name LIKE '%Point Grey%' OR VideoFilePath LIKE '%Point Grey%');
            UPDATE VideoClip SET SourceTypeInt = 10
                WHERE SourceType IS NULL AND SourceTypeInt = 0
                AND (Name LIKE '%FLIR%' OR Name LIKE '%Blackfly%' OR VideoFilePath LIKE '%FLIR%' OR VideoFilePath LIKE '%Blackfly%');
            UPDATE VideoClip SET SourceTypeInt = 3
                WHERE SourceType IS NULL AND SourceTypeInt = 0
                AND (Name LIKE '%AVT%' OR Name LIKE '%Manta%' OR VideoFilePath LIKE '%AVT%' OR VideoFilePath LIKE '%Manta%');
            UPDATE VideoClip SET SourceTypeInt = 11
                WHERE SourceType IS NULL AND SourceTypeInt = 0
                AND (Name = 'Fox' OR Name = 'Lynx' OR VideoFilePath LIKE '% Fox %' OR VideoFilePath LIKE '% Lynx %');
            UPDATE VideoClip SET SourceTypeInt = 1
                WHERE SourceType IS NULL AND SourceTypeInt = 0
                AND (Name LIKE '%Logitech%' OR Name LIKE '%StreamCam%' OR Name LIKE '%iVCam%'
                    OR VideoFilePath LIKE '%Logitech%' OR VideoFilePath LIKE '%StreamCam%' OR VideoFilePath LIKE '%iVCam%');
        ");

        // Drop the old TEXT column and rename the new INTEGER column
        DB.ExecuteNonQuery("ALTER TABLE VideoClip DROP COLUMN SourceType;");
        // The old column is dropped first so the name SourceType is free for the rename. Renaming
        // before the drop would collide with the existing column. After this step, code reading
        // SourceType sees the integer values built in SourceTypeInt.
        DB.ExecuteNonQuery("ALTER TABLE VideoClip RENAME COLUMN SourceTypeInt TO SourceType;");
    }

    /// <summary>
    /// Infers SourceType from legacy filename patterns for rows still at the default value.
    /// </summary>
    private void InferSourceTypeFromPatterns()
    {
        // Every UPDATE is limited to rows still at 0, so the first pattern that matches decides
        // the value, in the order listed. For example, a path containing both "Point Grey" and
        // "Blackfly" gets 4, because the Blackfly update no longer sees a 0. LIKE is
        // case-insensitive for ASCII in SQLite, so "flir" matches as well. Fox and Lynx are
        // stricter: Name must equal them exactly, and the path needs a space on each side, so
        // "Clip Fox 01" matches but "Fox\clip" does not. Rows that match no pattern stay at 0.
        DB.ExecuteNonQuery(@"
            UPDATE VideoClip SET SourceType = 4
                WHERE SourceType = 0 AND (Name LIKE '%Point Grey%' OR VideoFilePath LIKE '%Point Grey%');
            UPDATE VideoClip SET SourceType = 10
                WHERE SourceType = 0
                AND (Name LIKE '%FLIR%' OR Name LIKE '%Blackfly%' OR VideoFilePath LIKE '%FLIR%' OR VideoFilePath LIKE '%Blackfly%');
            UPDATE VideoClip SET SourceType = 3
                WHERE SourceType = 0
                AND (Name LIKE '%AVT%' OR Name LIKE '%Manta%' OR VideoFilePath LIKE '%AVT%' OR VideoFilePath LIKE '%Manta%');
            UPDATE VideoClip SET SourceType = 11
                WHERE SourceType = 0
                AND (Name = 'Fox' OR Name = 'Lynx' OR VideoFilePath LIKE '% Fox %' OR VideoFilePath LIKE '% Lynx %');
            UPDATE VideoClip SET SourceType = 1
                WHERE SourceType = 0
                AND (Name LIKE '%Logitech%' OR Name LIKE '%StreamCam%' OR Name LIKE '%iVCam%'
                    OR VideoFilePath LIKE '%Logitech%' OR VideoFilePath LIKE '%StreamCam%' OR VideoFilePath LIKE '%iVCam%');
        ");
    }
}
