namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations
{
    /// <summary>
    /// Add ForcePlateDataFilePath and PressureDataFilePath to HardwareData table
    /// Migration #18 - MotionCatalyst 0.5.7
    /// </summary>
    internal sealed class MigrationStepTo18 : MigrationSimpleStep
    {
        /// <summary>
        /// These columns stay NULL until MigrationStepTo19 fills them for hardware that has a
        /// primary video.
        /// </summary>
        private const string SQL = @"
ALTER TABLE HardwareData ADD PressureDataFilePath TEXT;
ALTER TABLE HardwareData ADD ForcePlateDataFilePath TEXT;";


        public MigrationStepTo18(NativeDB db) : base(
            db,
            17,
            SQL)
        {
        }
    }
}
