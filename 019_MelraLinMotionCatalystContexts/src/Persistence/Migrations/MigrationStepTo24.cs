namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations
{
    /// <summary>
    /// Add VideoClip Angle to DB.
    /// Migration #24 - MotionCatalyst 0.5.9
    /// </summary>
    internal sealed class MigrationStepTo24 : MigrationSimpleStep
    {
        /// <summary>
        /// Angle is stored as TEXT and is NULL for existing clips.
        /// </summary>
        public MigrationStepTo24(NativeDB db) : base(db, 23, "ALTER TABLE VideoClip ADD Angle TEXT;") { }
    }
}
