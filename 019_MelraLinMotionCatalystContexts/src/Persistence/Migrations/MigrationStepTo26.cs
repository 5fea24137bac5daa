namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations
{
    /// <summary>
    /// Sample # 24 had MotionPlateVersion as NULL for HardwareData with Version1
    /// Migration #26 - MotionCatalyst 0.5.9
    /// </summary>
    internal sealed class MigrationStepTo26 : MigrationStepBase
    {
        public MigrationStepTo26(NativeDB db) : base(db, 25) { }

        protected override void MigrationScript()
        {
            // Both NULL and 0 count as unset and become version 1, so no row is left NULL after
            // this step.
            DB.ExecuteNonQuery(@"UPDATE HardwareData 
                SET MotionPlateVersion = 1
                WHERE MotionPlateVersion ISNULL OR MotionPlateVersion = 0;");
        }
    }
}
