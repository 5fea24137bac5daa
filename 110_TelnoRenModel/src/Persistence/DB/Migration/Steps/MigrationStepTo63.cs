/*
 * Adds six video-clip metadata columns to VideoClip in one step.
 */
namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 63
    /// </summary>
    internal sealed class MigrationStepTo63 : MigrationSimpleStep
    {
        /// <summary>
        /// Each column is NOT NULL, which SQLite accepts in ADD COLUMN only with a non-null
        /// default, so every existing row starts with 0.
        /// </summary>
        private const string Sql = @"
ALTER TABLE VideoClip ADD SizeHeight INTEGER NOT NULL DEFAULT 0;
ALTER TABLE VideoClip ADD SizeWidth INTEGER NOT NULL DEFAULT 0;
ALTER TABLE VideoClip ADD DurationTicks INTEGER NOT NULL DEFAULT 0;
ALTER TABLE VideoClip ADD ResolutionTicks INTEGER NOT NULL DEFAULT 0;
ALTER TABLE VideoClip ADD FrameRate NUMERIC NOT NULL DEFAULT 0;
ALTER TABLE VideoClip ADD TotalFrames INTEGER NOT NULL DEFAULT 0;
";

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStepTo63"/> class.
        /// </summary>
        public MigrationStepTo63(NativeDB db) : base(db, 62, Sql)
        {
        }
    }
}
