/*
 * Replaces IDX_PressureData_Samples with an index on PressureSampleID and PressureDataID; the old
 * index is dropped first because the new one reuses its name.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations
{
    /// <summary>
    /// Add additional index on PressureData_Samples table
    /// Migration #17 - MotionCatalyst 0.5.0
    /// </summary>
    internal sealed class MigrationStepTo17 : MigrationSimpleStep
    {
        private const string SQL = @"
DROP INDEX IDX_PressureData_Samples;
CREATE INDEX IDX_PressureData_Samples ON PressureData_Samples(PressureSampleID, PressureDataID);";


        public MigrationStepTo17(NativeDB db) : base(
            db,
            16,
            SQL)
        {
        }
    }
}
