/*
 * Renames the misspelled ForcePlataData_ChannelData table and adds an index on each listed table,
 * all in one script handed to the simple-step base with the number 14.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations
{
    /// <summary>
    /// Add indexes and fix misspelling
    /// Migration #15 - MotionCatalyst 0.5.0
    /// </summary>
    internal sealed class MigrationStepTo15 : MigrationSimpleStep
    {
        /// <summary>
        /// The rename must run first because IDX_ForcePlateData_ChannelData is created on the new
        /// table name; if they were swapped, that CREATE INDEX would fail on a missing table.
        /// </summary>
        private const string SQL = @"ALTER TABLE ForcePlataData_ChannelData RENAME TO ForcePlateData_ChannelData;

CREATE INDEX IDX_AnalysisData ON AnalysisData(TakeID);
CREATE INDEX IDX_AnalysisData_PhaseInfo ON AnalysisData_PhaseInfo(AnalysisDataID);
CREATE INDEX IDX_Club ON Club(ClubID);
CREATE INDEX IDX_ForcePlateData ON ForcePlateData(ForcePlateDataID, ForcePlateType);
CREATE INDEX IDX_ForcePlateData_ChannelData ON ForcePlateData_ChannelData(ChannelDataID, Channel);
CREATE INDEX IDX_HardwareData ON HardwareData(HardwareDataID);
CREATE INDEX IDX_LaunchMonitorData ON LaunchMonitorData(HardwareDataID, DeviceTypeEnum);
CREATE INDEX IDX_PressureData ON PressureData(HardwareDataID);
CREATE INDEX IDX_PressureData_Samples ON PressureData_Samples(PressureSampleID);
CREATE INDEX IDX_Session ON Session(SessionID, StudentID);
CREATE INDEX IDX_StrokeConditions ON StrokeConditions(LaunchMonitorDataID, PlayerID);
CREATE INDEX IDX_StrokeData ON StrokeData(LaunchMonitorDataID);
CREATE INDEX IDX_Student ON Student(StudentID, IsLinks, InstructorID);
CREATE INDEX IDX_Take ON Take(TakeID, Favorite, TakeTypeEnum, Rating, SessionID);
CREATE INDEX IDX_VideoClip ON VideoClip(VideoClipID, HardwareDataID, IsPrimaryClip);";


        /// <summary>
        /// As in the other simple steps, the number passed to the base is one less than the step
        /// number in the class name.
        /// </summary>
        public MigrationStepTo15(NativeDB db) : base(
            db,
            14,
            SQL)
        {
        }
    }
}
