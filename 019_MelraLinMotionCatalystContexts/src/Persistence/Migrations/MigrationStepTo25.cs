namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations
{
    /// <summary>
    /// Add VideoClip Source Type to DB.
    /// Migration #25 - MotionCatalyst 0.5.8
    /// </summary>
    internal sealed class MigrationStepTo25 : MigrationSimpleStep
    {
        /// <summary>
        /// SourceType is stored as TEXT and is NULL for existing clips.
        /// </summary>
        public MigrationStepTo25(NativeDB db) : base(db, 24, "ALTER TABLE VideoClip ADD SourceType TEXT;") { }
    }
}
