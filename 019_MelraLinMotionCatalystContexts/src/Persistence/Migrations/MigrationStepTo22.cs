namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations
{
    /// <summary>
    /// Add MotionPlateProtocol to HardwareData table
    /// Migration #22 - MotionCatalyst 0.5.7
    /// </summary>
    internal sealed class MigrationStepTo22 : MigrationSimpleStep
    {
        /// <summary>
        /// Existing rows get NULL here. MigrationStepTo26 later sets them to 1.
        /// </summary>
        public MigrationStepTo22(NativeDB db) : base(db, 21, "ALTER TABLE HardwareData ADD MotionPlateVersion INTEGER;") { }
    }
}
